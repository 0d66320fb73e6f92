/*
 * Messenger message that carries a backend response of type T together with the request that
 * produced it, the HTTP method used and an optional error. The error defaults to null when the
 * constructor is called without it, so receivers can tell success from failure by checking Error.
 */
using MisaNor.Core.Models.Rest;
using MvvmCross.Plugin.Messenger;

namespace MisaNor.Core.MessengerEvents
{
    public class HandleResponse<T> : MvxMessage where T : class
    {
        public T ResponseItem { get; set; }
        public T RequestItem { get; set; }
        public HttpMethod Method { get; set; }
        public BackendErrorResponse Error { get; set; }

        public HandleResponse(object sender, T response, T request, HttpMethod method, BackendErrorResponse error = null)
            : base(sender)
        {
            ResponseItem = response;
            RequestItem = request;
            Method = method;
            Error = error;
        }
    }
}
