/*
 * A consultant-use cart line of a seminar order, holding single use items that cascade with it.
 */
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Orders
{
    [Table("shoppingcart_consultant_use_items")]
    public class ShoppingCartItemConsultantUse : BaseShoppingCartItemSeminar
    {
        public ShoppingCartItemConsultantUse()
        {
            // Starts with an empty list, so items can be added before anything has been loaded.
            this.SingleConsultantUseItems = new List<SingleConsultantUseItem>();
        }

        public bool ShowSingleItems
        {
            get
            {
                // True only for the two listed seminar ids, which are compared case-sensitively.
                if (SeminarId.Equals("S00010") || SeminarId.Equals("S00020"))
                    return true;
                else
                    return false;
            }
        }

        [OneToMany(CascadeOperations = CascadeOperation.All)] public List<SingleConsultantUseItem> SingleConsultantUseItems { get; set; }
    }
}
