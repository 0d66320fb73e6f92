/*
 * Implements the UWP system service: it keeps the screen awake or lets it sleep through one
 * display request, and reads the first local user's domain name to work out a user name and
 * whether the machine is in an internal domain. The domain-membership answer is cached in a
 * nullable field after the first lookup, while the user name and domain name query the user API on
 * every call. Failures are logged rather than thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Services.System;
using Prinonor.Common.Debugging;
using Windows.System;
using Windows.System.Display;
using Windows.UI.ApplicationSettings;

namespace MisaNor.UWP.Services.System
{
    public class StoreSystemService : ISystemService
    {
        /// <summary>
        /// Null until IsInternalDomain first completes, then reused for the life of the instance.
        /// </summary>
        private bool? _inDomain;
        /// <summary>
        /// Created lazily and kept, so a later release acts on the same request that was activated.
        /// </summary>
        private DisplayRequest _request;

        public void KeepDisplayAwake(bool alwaysAwake)
        {
            Logger.Log($"KeepDisplayAwake={alwaysAwake}", Severity.Debug);

            try
            {
                _request = _request ?? new DisplayRequest();
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message, Severity.Error);
                Logger.Log(ex.StackTrace, Severity.Error);
            }

            // If construction threw, the field is still null and the display state is left
            // unchanged.
            if (_request == null) return;

            try
            {
                if (alwaysAwake)
                {
                    _request.RequestActive();
                }
                else
                {
                    _request.RequestRelease();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message, Severity.Error);
                Logger.Log(ex.StackTrace, Severity.Error);
            }
        }

        public async Task<string> GetWindowsUsername()
        {
            var domain = await GetWindowsDomainName();
            var split = domain.Split('\\', StringSplitOptions.None);
            return split.Length == 2 ? split[1] : domain;
        }

        private async Task<string> GetUserProperty(string prop)
        {
            try
            {
                var users = await User.FindAllAsync(UserType.LocalUser);
                // Only the first local user found is consulted.
                var user = users?.FirstOrDefault();
                object result;
                result = user == null ? string.Empty : await user.GetPropertyAsync(prop);

                // A property value that is not a string becomes null here.
                return result as string;
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
                // Any exception is turned into a fixed text, which callers then receive as if it
                // were the domain name.
                return $"Kein Zugriff";
            }
        }



        public async Task<string> GetWindowsDomainName()
        {
            return await GetUserProperty(KnownUserProperties.DomainName);
        }

        public async Task<bool> IsInternalDomain()
        {
            if (_inDomain.HasValue)
            {
                return _inDomain.Value;
            }

            var domainName = await GetWindowsDomainName();
            // This is a case-insensitive substring match against a fixed marker, and a null domain
            // name counts as not internal.
            _inDomain = domainName?.ToLower().Contains("examplecorp") == true;
            return _inDomain.Value;

        }
    }
}
