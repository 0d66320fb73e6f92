using System;
using Prinonor.Common.Debugging;
using Newtonsoft.Json;

namespace MisaNor.Core.Models.Rest.TreeMember
{
    /// <summary>
    /// Interface for a json tree
    /// </summary>
    public interface IIdocJsonTreeMember
    {
        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        string Key { get; }

        /// <summary>
        /// Gets the type of the token.
        /// </summary>
        /// <value>
        /// The type of the token.
        /// </value>
        JsonToken TokenType { get; }

        /// <summary>
        /// Sets the child.
        /// </summary>
        /// <param name="member">The member.</param>
        /// <returns></returns>
        IIdocJsonTreeMember SetChild(IIdocJsonTreeMember member);

        /// <summary>
        /// Gets the child.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        IIdocJsonTreeMember GetChild(string key);

        /// <summary>
        /// Writes the json.
        /// </summary>
        /// <param name="writer">The writer.</param>
        void WriteJson(JsonWriter writer);

        /// <summary>
        /// Returns the tree structrue as string
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns>A String</returns>
        string Log(int level);

        /// <summary>
        /// Logs the specified severity.
        /// </summary>
        /// <param name="severity">The severity.</param>
        void Log(Severity severity = Severity.Critical);
    }
}
