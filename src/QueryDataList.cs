using System.Collections.Generic;

namespace GalriNia.DataBase
{
    /// <summary>
    /// 查询数据列表，包含数据总数量
    /// </summary>
    public class QueryDataList<T> : List<T>
    {
        /// <summary>
        /// 总共的数据数量
        /// </summary>
        public int TotalCount { get; set; }
    }
}
