/*
 * Distinguishes customers, groups and subgroups in a customer tree, using fixed values 0 to 2.
 */
namespace MisaNor.Core.Models.Customers
{
    public enum CustomerTreeMemberKind
    {
        Customer = 0,
        Group = 1,
        SubGroup = 2
    }
}
