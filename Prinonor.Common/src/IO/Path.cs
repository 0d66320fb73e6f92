namespace Prinonor.Common.IO
{
    /// <summary>
    /// File-name helpers that read both separators, '/' and '\', whatever the platform.
    /// </summary>
    public static class Path
    {
        public static string GetFileNameWithoutExtension(string path)
        {
            if (path == null)
                return null;

            var name = path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            var dot = name.LastIndexOf('.');
            return dot < 0 ? name : name.Substring(0, dot);
        }
    }
}
