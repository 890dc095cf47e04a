using _Microsoft.Android.Resource.Designer;

namespace Flex.Apps.Shared {
    public class Resource : _Microsoft.Android.Resource.Designer.Resource {
    }
}
