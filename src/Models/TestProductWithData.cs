using System.Collections.Generic;
using GalriNia.DataBase.Model;

namespace GalriNia.DataBase.Models
{
    /// <summary>
    /// 产品数据（包括测试数据）
    /// </summary>
    public class TestProductWithData
    {
        /// <summary>
        /// 产品数据
        /// </summary>
        public TestProduct Product { get; set; }
        /// <summary>
        /// 测试数据集合
        /// </summary>
        public List<TestDataWithDetails> TestDatas { get; set; }
    }

    /// <summary>
    /// 测试数据（包括实测项目数据）
    /// </summary>
    public class TestDataWithDetails
    {
        /// <summary>
        /// 上传状态
        /// </summary>
        public bool IsUploaded { get; set; }
        /// <summary>
        /// 测试头数据
        /// </summary>
        public TestData MainData { get; set; }
        /// <summary>
        /// 实测项目数据
        /// </summary>
        public List<TestDataDetail> Details { get; set; } = new List<TestDataDetail>();
    }
}
