namespace MisaNor.Core.Application
{
    /// <summary>
    /// Whether this is a debug or a release build (GlobalConstants.DebugOrRelease).
    /// </summary>
    public enum DebugRelease
    {
        Debug,
        Release
    }

    public static class SystemTypeHelper
    {
        /// <summary>
        /// The backend environment as the Dashboard's title names it.
        /// </summary>
        public static string TypeToString(SystemType type)
        {
            switch (type)
            {
                case SystemType.TestSystem:
                    return "DEV";
                case SystemType.QsSystem:
                    return "QS";
                case SystemType.Localhost:
                    return "LOCALHOST";
                default:
                    return "LIVE";
            }
        }
    }
}
