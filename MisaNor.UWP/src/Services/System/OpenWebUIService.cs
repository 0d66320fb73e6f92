/*
 * Maps a web UI location to a page of the backend admin area and opens it through the Windows
 * launcher. It returns whether the launch succeeded, or false when the location has no page.
 */
using System;
using System.Threading.Tasks;
using MisaNor.Core;
using MisaNor.Core.Models.WebInterface;
using MisaNor.Core.Services.System;
using Windows.System;

namespace MisaNor.UWP.Services.System
{
    public class OpenWebUIService : IOpenWebUIService
    {
        public async Task<bool> OpenBackendUI(WebUILocation location)
        {
            string pagename;

            switch(location)
            {
                case WebUILocation.Vacation:
                    pagename = "vacationRequests";
                    break;

                case WebUILocation.Orders:
                    pagename = "queuedOrders";
                    break;

                // Any location other than Vacation or Orders returns false without launching
                // anything.
                default:
                    return false;

            }


            var baseUrl = GlobalConstants.BaseUrl;

            // The page name goes into the fragment after "#", so Orders gives BaseUrl +
            // "/index.php/admin#/queuedOrders". The global:: prefix is needed because, inside this
            // namespace, a bare "System" resolves to MisaNor.UWP.Services.System.
            var uri = new global::System.Uri(baseUrl + "/index.php/admin#/" + pagename);

            return await Launcher.LaunchUriAsync(uri);
        }
    }
}
