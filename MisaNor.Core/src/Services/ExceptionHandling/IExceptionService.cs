/*
 * Declares a single asynchronous handler that receives a HandledException model.
 */
using System.Threading.Tasks;
using MisaNor.Core.Models.Exceptions;

namespace MisaNor.Core.Services.ExceptionHandling
{
    public interface IExceptionService
    {
        Task HandleException(HandledException handledException);
    }
}
