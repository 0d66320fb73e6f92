using MisaNor.Core.Models.Tree;

namespace MisaNor.Core.Models.Materials
{
    /// <summary>
    /// Member of the material tree: material section, group or article.
    /// </summary>
    public interface IMaterialTreeMember : ITreeMember
    {
    }
}
