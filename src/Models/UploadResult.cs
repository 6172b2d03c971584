using System;

namespace GalriNia.DataBase.Models
{
    /// <summary>
    /// 上传结果
    /// </summary>
    public class UploadResult
    {
        /// <summary>
        /// 表ID（主键）
        /// </summary>
        public int Id;
        /// <summary>
        /// 产品ID
        /// </summary>
        public int ProductId;
        /// <summary>
        /// 测试头数据ID
        /// </summary>
        public int TestDataId;
        /// <summary>
        /// 上传时间
        /// </summary>
        public DateTime UploadTime;
    }
}
