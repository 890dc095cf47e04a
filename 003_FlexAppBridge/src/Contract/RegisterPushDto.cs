/*
 * Carries a push registration of hash, app, device, session, token and tag, plus an optional test
 * message whose title, body and tab id are strings.
 */
namespace Flex.AppBridge.Contract;
using Enums;

public sealed class RegisterPushDto
{
    public string Hash { get; set; }
    public App.AppIdentifier AppIdentifier { get; set; }
    public string DeviceId { get; set; }
    public string Session { get; set; }
    public string Token { get; set; }
    public string Tag { get; set; }
    public TestMessageDto TestMessage { get; set; }
}

public sealed class TestMessageDto
{
    public string Title { get; set; }
    public string Body { get; set; }
    public string TabId { get; set; }
}
