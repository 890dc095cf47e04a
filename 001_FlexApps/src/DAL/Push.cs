using System.Threading.Tasks;
using Flex.AppBridge.Dto;
using Flex.Apps.Shared.Managers;

namespace Flex.Apps.DAL
{
    class Push
    {
        /// <summary>
        /// Asks the backend to send the push notification; true when it accepted it.
        /// </summary>
        public static async Task<bool> SendPushNotification(PushRequestDto pushRequestDto)
        {
            return await Network.PostData(Base.Config.Instance.BaseUrl(Base.Config.API.System_Push1) + Base.Config.Instance.BaseFormat,
                Shared.Json.Convert.SerializeObject(pushRequestDto)).ConfigureAwait(false);
        }
    }
}
