namespace Prinonor.Common.Debugging
{
    /// <summary>
    /// The framework's stopwatch under the program's own name, so that <see cref="StartNew"/>
    /// hands back this type.
    /// </summary>
    public class Stopwatch : System.Diagnostics.Stopwatch
    {
        public new static Stopwatch StartNew()
        {
            var watch = new Stopwatch();
            watch.Start();
            return watch;
        }
    }
}
