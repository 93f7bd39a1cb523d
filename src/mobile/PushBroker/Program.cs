/*
 * Runs as a console helper for Windows push (WNS) in one of three modes, chosen by how the process
 * was started. With "--channel" it asks WNS for a channel and prints the result as one JSON object
 * on standard output. When Windows starts it for a push, it writes a small JSON event file under
 * local application data and prints nothing. Main attaches the PushReceived handler before
 * Register, checks the activation before the arguments, and calls Unregister in a finally block on
 * every path after registration. The exit code is 0 for "registered" and "unsupported" responses,
 * for push handling and for the wait timeout, and 1 for any other response.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Windows.AppLifecycle;
using Microsoft.Windows.PushNotifications;

namespace Evrobex.PushBroker;

internal static class Program
{
    private static readonly Guid RemoteIdentifier = Guid.Empty;
    /// <summary>
    /// Web defaults give camelCase property names; Persist and WriteResponseAsync both use these
    /// options, so their JSON follows the same rules.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    [STAThread]
    private static async Task<int> Main(string[] args)
    {
        // This returns before Register, so no registration is made and the finally block below
        // does not run; the "unsupported" status still gives exit code 0.
        if (!PushNotificationManager.IsSupported())
        {
            return await WriteResponseAsync(new BrokerResponse(
                Status: "unsupported",
                Token: string.Empty,
                Authorized: false,
                Message: "Windows App SDK Push wird auf diesem Gerät nicht unterstützt."));
        }

        // RunContinuationsAsynchronously keeps Main's continuation from running inline inside the
        // push event handler, and TrySetResult lets later pushes complete nothing without
        // throwing.
        var received = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var manager = PushNotificationManager.Default;
        manager.PushReceived += (_, eventArgs) =>
        {
            Persist(eventArgs);
            received.TrySetResult();
        };
        manager.Register();

        try
        {
            // The push activation is checked before any argument, so a push launch writes its
            // event and exits with 0 whatever arguments it carries.
            var activation = AppInstance.GetCurrent().GetActivatedEventArgs();
            if (activation.Kind == ExtendedActivationKind.Push && activation.Data is PushNotificationReceivedEventArgs pushArgs)
            {
                Persist(pushArgs);
                return 0;
            }

            if (args.Any(value => string.Equals(value, "--channel", StringComparison.OrdinalIgnoreCase)))
            {
                return await RequestChannelAsync(manager);
            }

            // On a launch by the push server the process waits up to 30 seconds for PushReceived;
            // WaitAsync throws TimeoutException if no push arrives, and the handler below turns
            // that into exit code 0.
            if (args.Any(value => value.StartsWith("----WindowsAppRuntimePushServer:", StringComparison.OrdinalIgnoreCase)))
            {
                await received.Task.WaitAsync(TimeSpan.FromSeconds(30));
                return 0;
            }

            return await WriteResponseAsync(new BrokerResponse(
                Status: "failed",
                Token: string.Empty,
                Authorized: false,
                Message: "Der Windows-Push-Broker wurde ohne unterstützten Startmodus aufgerufen."));
        }
        catch (TimeoutException)
        {
            return 0;
        }
        catch (Exception ex)
        {
            // Only the exception's type name goes into the message, so the caller gets a short,
            // fixed form of text.
            return await WriteResponseAsync(new BrokerResponse(
                Status: "failed",
                Token: string.Empty,
                Authorized: false,
                Message: $"WNS-Registrierung fehlgeschlagen ({ex.GetType().Name})."));
        }
        finally
        {
            manager.Unregister();
        }
    }

    private static async Task<int> RequestChannelAsync(PushNotificationManager manager)
    {
        var channelResult = await manager.CreateChannelAsync(RemoteIdentifier);
        // Success needs both the completed status and a non-null channel; the token printed is the
        // channel URI.
        if (channelResult.Status == PushNotificationChannelStatus.CompletedSuccess && channelResult.Channel != null)
        {
            return await WriteResponseAsync(new BrokerResponse(
                Status: "registered",
                Token: channelResult.Channel.Uri.ToString(),
                Authorized: true,
                Message: "WNS-Hintergrundzustellung ist registriert."));
        }

        return await WriteResponseAsync(new BrokerResponse(
            Status: "failed",
            Token: string.Empty,
            Authorized: false,
            Message: $"WNS konnte keinen Kanal erstellen ({channelResult.Status})."));
    }

    /// <summary>
    /// Holds the push deferral while the event file is written and completes it in finally, so it
    /// is released even when a write throws; the exception still reaches the caller. The envelope
    /// holds only fixed labels and the receive time.
    /// </summary>
    private static void Persist(PushNotificationReceivedEventArgs eventArgs)
    {
        var deferral = eventArgs.GetDeferral();
        try
        {
            var envelope = new
            {
                Kind = "native-push",
                Phase = "received",
                Subscriber = "windows",
                Provider = "wns",
                ReceivedAt = DateTimeOffset.UtcNow
            };

            var directory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Evrobex",
                "Push",
                "events");
            Directory.CreateDirectory(directory);

            // The name is a fixed-width UTC timestamp down to 100-nanosecond units plus a
            // 32-hex-digit GUID, so names sort in receive order and two pushes in the same tick
            // still differ.
            var filenameBase = $"{DateTimeOffset.UtcNow:yyyyMMddHHmmssfffffff}-{Guid.NewGuid():N}";
            var temporaryPath = Path.Combine(directory, filenameBase + ".tmp");
            var targetPath = Path.Combine(directory, filenameBase + ".json");
            // Writing to .tmp and then renaming means a reader that looks only for .json files
            // never sees a half-written file.
            File.WriteAllText(temporaryPath, JsonSerializer.Serialize(envelope, JsonOptions));
            File.Move(temporaryPath, targetPath);
        }
        finally
        {
            deferral.Complete();
        }
    }

    private static async Task<int> WriteResponseAsync(BrokerResponse response)
    {
        await using var output = Console.OpenStandardOutput();
        await JsonSerializer.SerializeAsync(output, response, JsonOptions);
        await output.FlushAsync();
        // Any status other than "registered" or "unsupported", such as "failed", gives exit code
        // 1.
        return response.Status is "registered" or "unsupported" ? 0 : 1;
    }

    private sealed record BrokerResponse(
        [property: JsonPropertyName("status")] string Status,
        [property: JsonPropertyName("token")] string Token,
        [property: JsonPropertyName("authorized")] bool Authorized,
        [property: JsonPropertyName("message")] string Message);
}
