// The platform's stand-in for 007 StoreSystemService: the operating system's user and domain instead of the first
// local Windows user's properties; keeping the display awake is Windows' and is only logged.
using System;
using System.Threading.Tasks;
using MisaNor.Core.Services.System;
using Prinonor.Common.Debugging;

namespace MisaNor.Host.Services
{
    public class HostSystemService : ISystemService
    {
        private bool? _inDomain;

        public void KeepDisplayAwake(bool alwaysAwake)
        {
            Logger.Log($"KeepDisplayAwake={alwaysAwake}", Severity.Debug);
        }

        public async Task<string> GetWindowsUsername()
        {
            var domain = await GetWindowsDomainName();
            // A value like "DOMAIN\\name" yields "name"; anything without exactly one backslash is
            // returned whole.
            var split = domain.Split('\\', StringSplitOptions.None);
            return split.Length == 2 ? split[1] : domain;
        }

        /// <summary>
        /// In the form of Windows' domain name property, "DOMAIN\name".
        /// </summary>
        public Task<string> GetWindowsDomainName()
        {
            return Task.FromResult($"{Environment.UserDomainName}\\{Environment.UserName}");
        }

        public async Task<bool> IsInternalDomain()
        {
            // The domain check is cached for the lifetime of this instance after the first call.
            if (_inDomain.HasValue)
            {
                return _inDomain.Value;
            }

            var domainName = await GetWindowsDomainName();
            _inDomain = domainName?.ToLower().Contains("examplecorp") == true;
            return _inDomain.Value;
        }
    }
}
