/*
 * Registers a device for push notifications by calling the push endpoint with URL-encoded query
 * values and deserializing the reply. The short overload fills in a fixed title, body and tab. A
 * failed or empty reply is retried after 5 seconds, up to three times, so at most four requests
 * are made. When all of them fail, the caller gets a ServerError result instead of an exception.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Flex.Apps.Dto;
using Flex.Apps.Shared.Json;
using Flex.Apps.Shared.Managers;
using static Flex.AppBridge.Contract.App;

namespace Flex.Apps.DAL
{
    class User
    {
        public static async Task<PushRoot> RegisterUserForPush(string Session, string PushToken, string PushTag, string DeviceId, AppIdentifier appIdentifier)
        {
            return await RegisterUserForPush(Session, PushToken, PushTag, DeviceId, "Welcome", "You will now receive notifications from Zenviria", "61", appIdentifier).ConfigureAwait(false);
        }

        public static async Task<PushRoot> RegisterUserForPush(string Session, string PushToken, string PushTag, string DeviceId, string Title, string Body, string TabId, AppIdentifier appIdentifier, int retries = 0)
        {
            // Passing the session here also stores it in the shared config when it is not empty.
            // The app identifier is sent as its integer value.
            DeserializeResult<PushRoot> result = Shared.Json.Convert.TryDeserializeObject<PushRoot>(await Network.FetchData(Base.Config.Instance.BaseUrl(Base.Config.API.User_StorePushNotification2, Session)
                + "Token=" + global::System.Net.WebUtility.UrlEncode(PushToken)
                + "&Tag=" + global::System.Net.WebUtility.UrlEncode(PushTag)
                + "&DeviceId=" + global::System.Net.WebUtility.UrlEncode(DeviceId)
                + "&Title=" + global::System.Net.WebUtility.UrlEncode(Title)
                + "&Body=" + global::System.Net.WebUtility.UrlEncode(Body)
                + "&TabId=" + global::System.Net.WebUtility.UrlEncode(TabId)
                + "&AppIdentifier=" + global::System.Net.WebUtility.UrlEncode(((int)appIdentifier).ToString())
                + Base.Config.Instance.BaseFormat).ConfigureAwait(false));
            if (result.Success && result.Result != null)
                return result.Result;
            else if (retries < 3)
            {
                await Task.Delay(TimeSpan.FromSeconds(5)); //Try again after 5 seconds
                return await RegisterUserForPush(Session, PushToken, PushTag, DeviceId, Title, Body, TabId, appIdentifier, retries + 1);
            }

            return new PushRoot() { Return = Root.ReturnTypes.ServerError };
        }
    }
}
