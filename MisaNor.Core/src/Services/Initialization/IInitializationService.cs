/*
 * Declares opening a connection for a user name, closing one optionally by name, and importing
 * local data.
 */
using System.Threading.Tasks;
using MisaNor.Core.ViewModels;
using MisaNor.Core.ViewModels.Login;
using MisaNor.Core.Wrapper.Conditions;

namespace MisaNor.Core.Services.Initialization
{
    public interface IInitializationService
    {
        Task<bool> SetupConnection(string username);
        Task<bool> CloseConnection(string name = null);
        Task ImportLocalData();
    }
}
