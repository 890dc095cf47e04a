/*
 * Image resource names; the splash screen is the only one.
 */
namespace Flex.Apps.Enums
{
    enum ImageResource
    {
        SplashScreen
    }
}
