using System;

namespace GalriNia.DataBase.Model
{
    /// <summary>
    /// 测试头数据
    /// </summary>
    public class TestData
    {
        /// <summary>
        /// 表ID（主键）
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 唯一编号
        /// </summary>
        public string GuidId { get; set; }
        /// <summary>
        /// 产品ID
        /// </summary>
        public int ProductId { get; set; }
        /// <summary>
        /// 开始测试时间
        /// </summary>
        public DateTime StartTime { get; set; }
        /// <summary>
        /// 测试耗时（秒）
        /// </summary>
        public int TestTime { get; set; }
        /// <summary>
        /// 测试结果
        /// </summary>
        public string TestResult { get; set; }
        /// <summary>
        /// 工站编号
        /// </summary>
        public string StationNumber { get; set; }
    }
}
