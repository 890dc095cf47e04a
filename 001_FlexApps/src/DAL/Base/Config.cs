/*
 * Builds request URLs for the server API from a single shared, lazily created instance that holds
 * the session and the current server number. Each API name becomes a path by turning its
 * underscore into a slash, so User_Login3 becomes User/Login3. The path is added after the domain,
 * which gets the server number formatted in. Every URL records which server it used, and
 * SwitchServer flips to the other of servers 1 and 2 based on that record.
 */
using System;

namespace Flex.Apps.DAL.Base
{
    sealed class Config
    {
        private static volatile Config _instance;
        private static readonly object _syncRoot = new object();

        /// <summary>
        /// The order gives each name its number from 0, and each name is also the URL path, so
        /// renaming a member changes the request URL.
        /// </summary>
        public enum API
        {
            Location_Calendar3 = 0,
            Location_Find3,
            Location_Live4,
            System_App3,
            System_Document3,
            User_BookingMore3,
            User_Bookings3,
            User_Code3,
            User_Home3,
            User_Login3,
            User_Logout3,
            User_Order3,
            User_OrderCallback3,
            User_OrderReceipt3,
            User_Settings3,
            User_Statement3,
            User_StorePushNotification2,
            System_PNR1,
            System_Push1
        };

        private Config() { }

        /// <summary>
        /// Double-checked locking; the volatile field makes the second null check see a finished
        /// instance.
        /// </summary>
        public static Config Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                            _instance = new Config();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// The server number fills the placeholder in the configured domain format.
        /// </summary>
        public static string BaseDomainName()
        {
            return string.Format(Flex.Apps.AppSettings.Get().BaseDomainName, Instance.BaseServerId);

        }

        public string BaseUrl(API method)
        {
            Instance.BaseServerIdLastRequest = Instance.BaseServerId;
            return BaseDomainName() + method.ToString().Replace("_", "/") + "/?App=ZALTARIX&Session=" + Instance.Session + "&";
        }

        public string BaseUrl(API method, string Session)
        {
            // An empty session keeps the stored one, so later calls without a session reuse the
            // last session given.
            if (Session.Length > 0)
                Instance.Session = Session;
            return BaseUrl(method);
        }

        public void SwitchServer()
        {
                // Uses the server of the last request, not the current one. Before any request the
                // last server is 0, so the result is server 1.
                BaseServerId = (ushort)(BaseServerIdLastRequest == 1 ? 2 : 1);
        }

        public ushort BaseServerIdLastRequest = 0;
        public ushort BaseServerId = 1;
        public string Session = String.Empty;
        /// <summary>
        /// Appended by callers after the last query parameter.
        /// </summary>
        public readonly string BaseFormat = "&.json";
    }
}
