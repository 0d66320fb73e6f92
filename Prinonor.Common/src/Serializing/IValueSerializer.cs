namespace Prinonor.Common.Serializing
{
    /// <summary>
    /// Turns values into text and back.
    /// </summary>
    public interface IValueSerializer
    {
        string Serialize<T>(T value);

        T Deserialize<T>(string value);
    }
}
