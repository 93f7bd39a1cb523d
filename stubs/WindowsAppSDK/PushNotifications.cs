// Stand-in for the Windows App SDK push notifications and WNS: a channel is a folder under
// <local application data>/WindowsAppSDK/channels, and a push is a file written into it.
// WINDOWSAPPSDK_STANDIN_PUSH=unsupported: push is not supported; WINDOWSAPPSDK_STANDIN_PUSH=offline: WNS is unreachable.
namespace Microsoft.Windows.PushNotifications;

public enum PushNotificationChannelStatus
{
    CompletedSuccess,
    CompletedFailure
}

public sealed record PushNotificationChannel(Uri Uri);

public sealed record PushNotificationCreateChannelResult(PushNotificationChannelStatus Status, PushNotificationChannel? Channel);

public sealed class PushNotificationReceivedEventArgs(string path)
{
    public PushNotificationDeferral GetDeferral() => new(path);
}

public sealed class PushNotificationDeferral(string path)
{
    /// <summary>
    /// Completing a deferral deletes the push's file in this stub, removing it from the pushes a
    /// later start would treat as waiting. The real deferral only signals that handling has ended.
    /// </summary>
    public void Complete() => File.Delete(path);
}

public sealed class PushNotificationManager
{
    private FileSystemWatcher? watcher;

    public static PushNotificationManager Default { get; } = new();

    internal static string ChannelsFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WindowsAppSDK", "channels");

    private static string? Setting => Environment.GetEnvironmentVariable("WINDOWSAPPSDK_STANDIN_PUSH");

    public event EventHandler<PushNotificationReceivedEventArgs>? PushReceived;

    public static bool IsSupported() => Setting != "unsupported";

    public void Register()
    {
        watcher = new FileSystemWatcher(Directory.CreateDirectory(ChannelsFolder).FullName) { IncludeSubdirectories = true };
        watcher.Created += (_, created) =>
        {
            if (File.Exists(created.FullPath))
            {
                PushReceived?.Invoke(this, new PushNotificationReceivedEventArgs(created.FullPath));
            }
        };
        watcher.EnableRaisingEvents = true;
    }

    public void Unregister() => watcher?.Dispose();

    /// <summary>
    /// This stub ignores remoteId, while the real call uses it to identify the app to WNS.
    /// </summary>
    public Task<PushNotificationCreateChannelResult> CreateChannelAsync(Guid remoteId)
    {
        if (Setting == "offline")
        {
            return Task.FromResult(new PushNotificationCreateChannelResult(PushNotificationChannelStatus.CompletedFailure, null));
        }

        var folder = Directory.CreateDirectory(Path.Combine(ChannelsFolder, Guid.NewGuid().ToString("N")));
        var channel = new PushNotificationChannel(new Uri(folder.FullName + Path.DirectorySeparatorChar));
        return Task.FromResult(new PushNotificationCreateChannelResult(PushNotificationChannelStatus.CompletedSuccess, channel));
    }
}
