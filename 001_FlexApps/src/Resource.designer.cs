using _Microsoft.Android.Resource.Designer;

namespace Flex.Apps {
    public class Resource : _Microsoft.Android.Resource.Designer.Resource {
    }
}
