/*
 * Copies the TabId, JsonPushData and MessageId string extras from an Android Intent into
 * properties, keeping their defaults when the Intent has no extras.
 */
using Android.Content;

namespace Flex.Apps.Droid
{
    public class IntentExtra
    {
        public string TabId { get; set; } = "-1";
        public string JsonPushData { get; set; } = string.Empty;
        public string MessageId { get; set; } = string.Empty;

        public IntentExtra(Intent intent)
        {
            if (intent.Extras == null) return;

            var keys = intent.Extras.KeySet();

            if (keys == null) return;

            foreach (var key in keys)
            {
                if (key == null) continue;

                var value = intent.Extras.GetString(key);

                // Keys match only on the exact, case-sensitive property name, so a key such as
                // "tabId" is ignored; a null value keeps TabId at "-1" and sets the other two to
                // empty.
                if (key == nameof(TabId))
                {
                    TabId = value ?? TabId;
                }

                if (key == nameof(JsonPushData))
                {
                    JsonPushData = value ?? string.Empty;
                }

                if (key == nameof(MessageId))
                {
                    MessageId = value ?? string.Empty;
                }
            }
        }
    }
}
