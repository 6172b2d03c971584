namespace GalriNia.DataBase.Model
{
    /// <summary>
    /// A tested unit as stored, identified by its product serial number.
    /// </summary>
    public class TestProduct
    {
        /// <summary>
        /// ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 产品序列号
        /// </summary>
        public string SerialNumber { get; set; }
    }
}
