namespace GalriNia.DataBase.Model
{
    /// <summary>
    /// 测试数据明细表
    /// </summary>
    public class TestDataDetail
    {
        /// <summary>
        /// 表ID（主键）
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 测试头数据ID
        /// </summary>
        public int TestDataId { get; set; }
        /// <summary>
        /// 测试顺序
        /// </summary>
        public int TestNumber { get; set; }
        /// <summary>
        /// 测试耗时（秒）
        /// </summary>
        public int TestTime { get; set; }
        /// <summary>
        /// 测试项目
        /// </summary>
        public string TestItem { get; set; }
        /// <summary>
        /// 下限值
        /// </summary>
        public string LowerLimit { get; set; }
        /// <summary>
        /// 上限值
        /// </summary>
        public string UpperLimit { get; set; }
        /// <summary>
        /// 数值单位
        /// </summary>
        public string ValueUnit { get; set; }
        /// <summary>
        /// 测试值
        /// </summary>
        public string TestValue { get; set; }
        /// <summary>
        /// 测试结果
        /// </summary>
        public string TestResult { get; set; }
    }
}
