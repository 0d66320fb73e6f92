using MisaNor.Core.Models.Tree;

namespace MisaNor.Core.Models.Products
{
    /// <summary>
    /// Member of the product tree: product section, group, subgroup, product or article.
    /// </summary>
    public interface IProductTreeMember : ITreeMember
    {
    }
}
