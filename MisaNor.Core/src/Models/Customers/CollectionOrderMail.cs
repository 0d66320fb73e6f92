/*
 * Maps rows of the collection_order_mail SQLite table to objects, each holding one mail string
 * under an auto-incremented nullable integer key.
 */
using SQLite;

namespace MisaNor.Core.Models.Customers
{
    [Table("collection_order_mail")]
    public class CollectionOrderMail
    {
        #region constructors

        public CollectionOrderMail()
        {
            
        }

        #endregion

        #region properties

        [PrimaryKey]
        [AutoIncrement]
        public int? Id { get; set; }
        public string Mail { get; set; }

        #endregion
    }
}
