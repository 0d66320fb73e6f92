/*
 * Event delegate in the usual sender-plus-arguments form, carrying loading message arguments.
 */
using MisaNor.Core.CustomEventArgs;

namespace MisaNor.Core.CustomEventHandler
{
    public delegate void LoadingMessageEventHandler(object sender, LoadingMessageEventArgs e);
}
