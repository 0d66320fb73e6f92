using MisaNor.Core.Models.Tree;

namespace MisaNor.Core.Models.Customers
{
    /// <summary>
    /// Member of the customer tree: customer group, subgroup or customer.
    /// </summary>
    public interface ICustomerTreeMember : ITreeMember
    {
    }
}
