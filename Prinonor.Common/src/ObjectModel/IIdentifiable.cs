namespace Prinonor.Common.ObjectModel
{
    /// <summary>
    /// An object that is told apart from others of its kind by its <see cref="Id"/>.
    /// </summary>
    public interface IIdentifiable<T>
    {
        T Id { get; }
    }
}
