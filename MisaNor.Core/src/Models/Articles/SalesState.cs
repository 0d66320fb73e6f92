/*
 * Lookup row for a sales state, keyed by Id with a description.
 */
using SQLite;

namespace MisaNor.Core.Models.Articles
{
    [Table("salesstate")]
    public class SalesState
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Description { get; set; }
    }
}
