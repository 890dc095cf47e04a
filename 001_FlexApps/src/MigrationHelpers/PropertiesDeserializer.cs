using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Xml;
using Flex.Apps.Logging;

namespace Flex.Apps.MigrationHelpers
{
    /// <summary>
    /// Reads the properties the Xamarin.Forms app saved in its isolated storage (PropertyStore.forms,
    /// a dictionary written by DataContractSerializer as binary XML). Null when there is none or it
    /// cannot be read.
    /// </summary>
    public class PropertiesDeserializer
    {
        private const string _propertyStoreFile = "PropertyStore.forms";

        public Task<IDictionary<string, object>?> DeserializePropertiesAsync()
        {
            return Task.Run(() =>
            {
                using var store = IsolatedStorageFile.GetUserStoreForApplication();
                if (!store.FileExists(_propertyStoreFile))
                {
                    return null;
                }
                try
                {
                    using var stream = store.OpenFile(_propertyStoreFile, FileMode.Open, FileAccess.Read);
                    using var reader = XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max);
                    var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
                    return (IDictionary<string, object>?)serializer.ReadObject(reader);
                }
                catch (Exception ex)
                {
                    Log.Write(Log.Level.Warning, ex, "Could not read the properties of the old app.");
                    return null;
                }
            });
        }
    }
}
