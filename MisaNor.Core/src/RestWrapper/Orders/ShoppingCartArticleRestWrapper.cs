/*
 * Holds a qualified article identifier with an optional KTEXT description. Every property is
 * marked Ignore, and only Description carries IdocIgnoreNull.
 */
using MisaNor.Core.Annotations;
using SQLite;

namespace MisaNor.Core.RestWrapper.Orders
{
    public class ShoppingCartArticleRestWrapper
    {
        [IdocProperty("QUALF")]
        [Ignore]
        public string Qualifier { get; set; }

        [IdocProperty("IDTNR")]
        [Ignore]
        public string Id { get; set; }

        [IdocProperty("KTEXT")]
        [IdocIgnoreNull()]
        [Ignore]
        public string Description { get; set; }
    }
}
