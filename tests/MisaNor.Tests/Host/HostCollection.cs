using Xunit;

namespace MisaNor.Tests.Host
{
    /// <summary>
    /// Mvx.IoCProvider is process-wide, so tests that build the host's setup run one at a time.
    /// </summary>
    [CollectionDefinition("Host", DisableParallelization = true)]
    public class HostCollection
    {
    }
}
