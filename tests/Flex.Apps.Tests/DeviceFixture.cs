using Android;

namespace Flex.Apps.Tests;

/// <summary>
/// The app, launched once on the stand-in device as the device program launches it, with the
/// backend stand-in on 127.0.0.1 and an old app's properties file in the data folder.
/// </summary>
public sealed class DeviceFixture
{
    public const string LegacyInstallationId = "legacy-install-id";

    public DeviceFixture()
    {
        var data = Path.Combine(Path.GetTempPath(), "flexapps-tests-" + Guid.NewGuid().ToString("N"));
        Device.Program.Start(data, false, new Dictionary<string, object> { ["Zenviria_UniqueId"] = LegacyInstallationId });
    }
}

[CollectionDefinition("device")]
public class DeviceCollection : ICollectionFixture<DeviceFixture>
{
}

[Collection("device")]
public abstract class DeviceTest
{
    protected static int Mark => AndroidDevice.Shown().Length;

    protected static void Do(params string[] events)
    {
        foreach (var line in events)
        {
            Device.Program.Handle(line);
        }
    }

    /// <summary>The first line the device shows after the mark that contains the text, waiting up to 20 s.</summary>
    protected static string WaitFor(string text, int since = 0, int seconds = 20)
    {
        for (var i = 0; i < seconds * 10; i++)
        {
            var line = AndroidDevice.Shown().Skip(since).FirstOrDefault(l => l.Contains(text));
            if (line != null)
            {
                return line;
            }
            Thread.Sleep(100);
        }
        Assert.Fail($"The device did not show '{text}'. It showed:\n" + string.Join("\n", AndroidDevice.Shown().Skip(since)));
        return "";
    }

    /// <summary>Five quick taps on the hidden trigger, then the code typed into the prompt it opens.</summary>
    protected static void OpenTestPage(string code = "SECRET_CODE_PLACEHOLDER")
    {
        var mark = Mark;
        Do(Enumerable.Repeat("touch SecretFunctionTrigger", 5).ToArray());
        WaitFor("prompt: Secret Function / Enter secret code: [OK|Cancel]", mark);
        Do("answer " + code);
    }

    protected static void OnMain(Action action) => AndroidDevice.Main.Send(action);

    protected static void WaitUntil(Func<bool> condition, int seconds = 20)
    {
        for (var i = 0; i < seconds * 10 && !condition(); i++)
        {
            Thread.Sleep(100);
        }
        Assert.True(condition());
    }

    protected static Page MainPage => Microsoft.Maui.Controls.Application.Current!.Windows[0].Page!;

    protected static Page? Modal
    {
        get
        {
            Page? modal = null;
            OnMain(() => modal = MainPage.Navigation.ModalStack.LastOrDefault());
            return modal;
        }
    }

    /// <summary>Whether the log entry reached the log service, or waits in the app's log cache (10 entries a minute are shipped).</summary>
    protected static bool Logged(string text) =>
        Device.Program.Backend.LogEntries.Any(e => e.GetValueOrDefault("message")?.Contains(text) == true) ||
        Directory.GetFiles(AndroidDevice.DataDir, "*.norteclog").Any(f => { try { return File.ReadAllText(f).Contains(text); } catch (IOException) { return false; } });
}
