/*
 * Kinds of product tree member, with fixed values Section 0, Group 1, SubGroup 2 and Product 3.
 */
namespace MisaNor.Core.Models.Products
{
    public enum ProductTreeMemberKind
    {
        Section = 0,
        Group = 1,
        SubGroup = 2,
        Product = 3
    }
}
