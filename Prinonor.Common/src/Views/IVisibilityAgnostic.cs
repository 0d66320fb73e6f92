namespace Prinonor.Common.Views
{
    /// <summary>
    /// Is told by its view when it is shown and when it is hidden again.
    /// </summary>
    public interface IVisibilityAgnostic
    {
        void BecameVisible(object state = null);

        void BecameInvisible(object state = null);
    }
}
