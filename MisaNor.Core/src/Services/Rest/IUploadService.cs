/*
 * Declares an async file upload to an endpoint, reporting success as a bool.
 */
using System.Threading.Tasks;

namespace MisaNor.Core.Services.Rest
{
    public interface IUploadService
    {
        Task<bool> UploadFile(string filename, string relativePath, string endpoint);
    }
}
