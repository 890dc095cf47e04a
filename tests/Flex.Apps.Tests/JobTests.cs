namespace Flex.Apps.Tests;

/// <summary>
/// One test a job (J1-J15 of DESIGN.md), driven as a user's phone drives the app.
/// </summary>
public class JobTests : DeviceTest
{
    [Fact]
    public void J1_Launch_opens_the_portal_with_version_user_agent_and_native_flags()
    {
        WaitFor("activity: SplashActivity started");
        WaitFor("activity: MainActivity started (TabId=-1, MessageId=, JsonPushData=)");
        WaitFor("web: loads https://e-vaskeri.zenviria.example?v=3.217 as 'Zenviria-Droid-e-vaskeri'");
        WaitFor("screen: SplashScreen shown");
        WaitFor("web: runs native.isNative = true;");
        WaitFor("web: runs native.platform = 'android';");
        WaitFor("backend: GET /System/App3/");
        Assert.Equal("3.217", Managers.AppSettings.CurrentVersion);
        Do("background");
        Assert.Equal(Enums.AppState.Stopped, Droid.MainActivity.AppState);
        Do("foreground");
        Assert.Equal(Enums.AppState.Resumed, Droid.MainActivity.AppState);
    }
}
