using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

#if WINDOWS
using Windows.Storage;
#endif

namespace Flex.Apps.MigrationHelpers
{
    /// <summary>
    ///     Contains methods, properties, and data that are common across the MAUI
    ///     application assembly.
    /// </summary>
	public class LegacyApplication
    {
        private static LegacyApplication _current = new LegacyApplication();
        private readonly PropertiesDeserializer _deserializer;
        private Task<IDictionary<string, object>> _propertiesTask;

        /// <summary>
        ///     Returns the Current instance of the application object.
        /// </summary>
        /// <value>
        ///     The current.
        /// </value>
        public static LegacyApplication Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new LegacyApplication();
                }

                return _current;
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="LegacyApplication" /> class.
        /// </summary>
        public LegacyApplication()
        {
            _deserializer = new PropertiesDeserializer();
        }

        /// <summary>
        ///     Gets the properties.
        /// </summary>
        public IDictionary<string, object> Properties
        {
            get
            {
                // Load the properties on demand if we haven't done so already.
                if (_propertiesTask == null)
                {
                    _propertiesTask = GetPropertiesAsync();
                }

                // Return the properties, blocking the thread if the properties haven't finished
                // loading yet.
                return _propertiesTask.ConfigureAwait(false).GetAwaiter().GetResult();
            }
        }

        private async Task<IDictionary<string, object>> GetPropertiesAsync()
        {
            // Attempt to read dictionary from the PropertiesDeserializer
            var properties = await _deserializer.DeserializePropertiesAsync().ConfigureAwait(false);

            if (properties == null)
            {
                properties = new Dictionary<string, object>(4);
            }

            // If the dictionary is empty, start with a fresh one
            if (!properties.Any())
            {
                properties =  new Dictionary<string, object>(4);
            }
            return properties;
        }
    }
}
