// Stand-in for the Windows App SDK app lifecycle: a start with the push server's argument while a push
// waits in a channel is a push activation with the oldest waiting push; any other start is a launch.
using Microsoft.Windows.PushNotifications;

namespace Microsoft.Windows.AppLifecycle;

public enum ExtendedActivationKind
{
    Launch,
    Push
}

public sealed record AppActivationArguments(ExtendedActivationKind Kind, object? Data);

public sealed class AppInstance
{
    public static AppInstance GetCurrent() => new();

    public AppActivationArguments GetActivatedEventArgs()
    {
        // Unlike the real app lifecycle, this stub decides from command-line arguments and channel
        // files only.
        var startedByPushServer = Environment.GetCommandLineArgs()
            .Any(value => value.StartsWith("----WindowsAppRuntimePushServer:", StringComparison.OrdinalIgnoreCase));
        var waitingPush = startedByPushServer && Directory.Exists(PushNotificationManager.ChannelsFolder)
            ? Directory.EnumerateDirectories(PushNotificationManager.ChannelsFolder).SelectMany(Directory.EnumerateFiles).MinBy(File.GetLastWriteTimeUtc)
            : null;
        return waitingPush == null
            ? new AppActivationArguments(ExtendedActivationKind.Launch, null)
            : new AppActivationArguments(ExtendedActivationKind.Push, new PushNotificationReceivedEventArgs(waitingPush));
    }
}
