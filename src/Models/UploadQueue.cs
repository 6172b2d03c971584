using System;

namespace GalriNia.DataBase.Models
{
    /// <summary>
    /// 上传队列
    /// </summary>
    public class UploadQueue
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
        /// 创建时间
        /// </summary>
        public DateTime CreateTime;
    }
}
