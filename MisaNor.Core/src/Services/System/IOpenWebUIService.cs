/*
 * Declares async opening of the backend UI at a given location.
 */
using System.Threading.Tasks;
using MisaNor.Core.Models.WebInterface;

namespace MisaNor.Core.Services.System
{
    public interface IOpenWebUIService
    {
        Task<bool> OpenBackendUI(WebUILocation location);
    }
}
