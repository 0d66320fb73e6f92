using Prinonor.Common.ObjectModel;

namespace MisaNor.Core.Models.Tree
{
    /// <summary>
    /// Interface for all tree member
    /// </summary>
    public interface ITreeMember : IIdentifiable<string>
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        string Name { get; }
    }
}
