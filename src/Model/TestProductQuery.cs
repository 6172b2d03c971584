/*
 * Holds product search criteria with paging, defaulting to page one of twenty rows.
 */
namespace GalriNia.DataBase.Model
{
    public class TestProductQuery
    {
        public string SerialNumber { get; set; } = "";
        public int PageSize { get; set; } = 20;
        public int PageIndex { get; set; } = 1;
    }
}
