/*
 * Groups platform calls: display keep-awake, Windows user and domain names, and an internal-domain
 * check.
 */
using System.Threading.Tasks;

namespace MisaNor.Core.Services.System
{
    public interface ISystemService
    {
        void KeepDisplayAwake(bool alwaysAwake);

        Task<string> GetWindowsUsername();

        Task<string> GetWindowsDomainName();

        Task<bool> IsInternalDomain();
    }
} 
