using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Orders
{
    [Table("seminar_participant")]
    public class SeminarParticipant
    {
        [PrimaryKey]
        [AutoIncrement]
        public int? Id { get; set; }

        public string Salutation { get; set; }

        public string Name1 { get; set; }
        public string Name2 { get; set; }



        [ForeignKey(typeof(ShoppingCartItemSeminar))]
        public int? ShoppingCartItemSeminarId { get; set; }
        
        /// <summary>
        /// The cascade setting lets WithChildren calls follow this link to the parent line.
        /// </summary>
        [ManyToOne(CascadeOperations = CascadeOperation.All)] 
        public ShoppingCartItemSeminar ShoppingCartItemSeminar { get; set; }
    }
}
