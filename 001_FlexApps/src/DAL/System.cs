using System.Net;
using System.Threading.Tasks;
using Flex.Apps.Dto;
using Flex.Apps.Shared.Json;
using Flex.Apps.Shared.Managers;

namespace Flex.Apps.DAL
{
    class System
    {
        /// <summary>
        /// Tells the backend which app version this device runs. Null when the call failed.
        /// </summary>
        public static async Task<Root?> UpdateVersionNumberForDevice()
        {
            DeserializeResult<Root> result = Shared.Json.Convert.TryDeserializeObject<Root>(await Network.FetchData(Base.Config.Instance.BaseUrl(Base.Config.API.System_App3)
                + "DeviceId=" + WebUtility.UrlEncode(Managers.AppSettings.DeviceId)
                + "&Tag=" + WebUtility.UrlEncode(Managers.AppSettings.PushTag)
                + "&Version=" + WebUtility.UrlEncode(Managers.Package.GetVersionAndBuild())
                + Base.Config.Instance.BaseFormat).ConfigureAwait(false));
            return result.Success && result.Result?.Return == Root.ReturnTypes.OK ? result.Result : null;
        }

        /// <summary>
        /// Completes once the web page has reported a session id, looking once a second.
        /// </summary>
        public static async Task WaitForWebSessionIsAvailable()
        {
            while (string.IsNullOrEmpty(Managers.AppSettings.WebViewCurrentSessionId))
            {
                await Task.Delay(1000).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Registers the device's push token and tag at the backend. Null when the call failed.
        /// </summary>
        public static async Task<PushRoot?> RegisterPushTagForDevice(string pushToken, string deviceTag)
        {
            DeserializeResult<PushRoot> result = Shared.Json.Convert.TryDeserializeObject<PushRoot>(await Network.FetchData(Base.Config.Instance.BaseUrl(Base.Config.API.System_PNR1)
                + "Token=" + WebUtility.UrlEncode(pushToken)
                + "&Tag=" + WebUtility.UrlEncode(deviceTag)
                + "&DeviceId=" + WebUtility.UrlEncode(Managers.AppSettings.DeviceId)
                + Base.Config.Instance.BaseFormat).ConfigureAwait(false));
            return result.Success && result.Result?.Return == Root.ReturnTypes.OK ? result.Result : null;
        }
    }
}
