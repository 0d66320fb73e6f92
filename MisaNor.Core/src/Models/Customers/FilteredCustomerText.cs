/*
 * Plain pair of a description and its long text, not mapped to a table.
 */
namespace MisaNor.Core.Models.Customers
{
    public class FilteredCustomerText
    {
        public string Description { get; set; }

        public string LongText { get; set; }
    }
}
