/*
 * Each test runs the built push broker as a child process through the dotnet host and checks its
 * JSON answer on standard output, its exit code and the files it leaves behind. Start points
 * XDG_DATA_HOME at a temporary folder per test, which on Unix is where .NET puts local application
 * data, so the stub's channel folders and the expected events folder both land there. Start also
 * sets the stub's push setting. RunAsync parses the answer as JSON, while RunRawAsync returns the
 * raw text for runs that print nothing.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Evrobex.PushBroker.Tests;

public sealed class BrokerTests : IDisposable
{
    /// <summary>
    /// This starts with the prefix the lifecycle stub looks for, so a broker started with it counts
    /// as a push activation whenever a push file is already waiting.
    /// </summary>
    private const string PushServerArgument = "----WindowsAppRuntimePushServer:-Embedding";
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own empty data folder, and
    /// Dispose deletes it recursively.
    /// </summary>
    private readonly string dataHome = Directory.CreateTempSubdirectory().FullName;

    private string EventsFolder => Path.Combine(dataHome, "Evrobex", "Push", "events");

    public void Dispose() => Directory.Delete(dataHome, true);

    [Fact]
    public async Task Channel_registers_a_new_channel_each_call()
    {
        var (first, firstExitCode) = await RunAsync(null, "--channel");
        var (second, _) = await RunAsync(null, "--channel");

        Assert.Equal(0, firstExitCode);
        Assert.Equal("registered", first.GetProperty("status").GetString());
        Assert.True(first.GetProperty("authorized").GetBoolean());
        var token = first.GetProperty("token").GetString()!;
        // The token is the channel folder as a file URI with a trailing separator, and the pattern
        // assumes '/' separators. The second call must give a different token because each channel
        // is a new folder named by a fresh Guid.
        Assert.Matches($"^file://{Regex.Escape(dataHome)}/WindowsAppSDK/channels/[^/]+/$", token);
        Assert.True(Directory.Exists(new Uri(token).LocalPath));
        Assert.NotEqual(token, second.GetProperty("token").GetString());
    }

    [Fact]
    public async Task Channel_fails_when_wns_is_offline()
    {
        // With "offline", the stub returns CompletedFailure with no channel, and the broker must
        // then answer failed with an empty token and exit code 1.
        var (answer, exitCode) = await RunAsync("offline", "--channel");

        Assert.Equal(1, exitCode);
        Assert.Equal("failed", answer.GetProperty("status").GetString());
        Assert.Equal("", answer.GetProperty("token").GetString());
        Assert.Equal("WNS konnte keinen Kanal erstellen (CompletedFailure).", answer.GetProperty("message").GetString());
    }

    [Fact]
    public async Task Push_activation_records_the_oldest_waiting_push_once()
    {
        var channel = await CreateChannelAsync();
        var oldest = Path.Combine(channel, "oldest");
        var newer = Path.Combine(channel, "newer");
        File.WriteAllText(oldest, "first");
        File.WriteAllText(newer, "second");
        // The older file is backdated by a minute, so the oldest-write-time choice picks it even
        // if both writes share the same timestamp.
        File.SetLastWriteTimeUtc(oldest, DateTime.UtcNow.AddMinutes(-1));

        // Only the oldest push is handled: it gets one event and its file is deleted, while the
        // newer file stays. The broker prints nothing here, so the raw runner is used instead of
        // the JSON parser.
        var (output, exitCode) = await RunRawAsync(Start(null, PushServerArgument));

        Assert.Equal(0, exitCode);
        Assert.Equal("", output);
        AssertOneEvent();
        Assert.False(File.Exists(oldest));
        Assert.True(File.Exists(newer));
    }

    [Fact]
    public async Task Push_arriving_while_waiting_is_recorded_at_once()
    {
        var channel = await CreateChannelAsync();
        var broker = Start(null, PushServerArgument);
        // The delay lets the broker start before the push exists, so the push has to be caught by
        // the folder watcher rather than by the startup scan for waiting pushes.
        await Task.Delay(TimeSpan.FromSeconds(2));
        var push = Path.Combine(channel, "push");
        File.WriteAllText(push, "payload");

        var (_, exitCode) = await RunRawAsync(broker);

        Assert.Equal(0, exitCode);
        AssertOneEvent();
        Assert.False(File.Exists(push));
    }

    [Fact]
    public async Task Unsupported_device_answers_unsupported()
    {
        var (answer, exitCode) = await RunAsync("unsupported", "--channel");

        Assert.Equal(0, exitCode);
        Assert.Equal("unsupported", answer.GetProperty("status").GetString());
        Assert.False(answer.GetProperty("authorized").GetBoolean());
    }

    [Fact]
    public async Task Errors_answer_failed_with_exit_code_one()
    {
        var (noMode, noModeExitCode) = await RunAsync(null);
        Assert.Equal(1, noModeExitCode);
        Assert.Equal("failed", noMode.GetProperty("status").GetString());
        Assert.Equal("Der Windows-Push-Broker wurde ohne unterstützten Startmodus aufgerufen.", noMode.GetProperty("message").GetString());

        // A plain file is put where the events folder should be. Recording the waiting push then
        // fails, and the expected answer names IOException.
        File.WriteAllText(Path.Combine(await CreateChannelAsync(), "push"), "payload");
        Directory.CreateDirectory(Path.GetDirectoryName(EventsFolder)!);
        File.WriteAllText(EventsFolder, "");
        var (blocked, blockedExitCode) = await RunAsync(null, PushServerArgument);
        Assert.Equal(1, blockedExitCode);
        Assert.Equal("failed", blocked.GetProperty("status").GetString());
        Assert.Equal("WNS-Registrierung fehlgeschlagen (IOException).", blocked.GetProperty("message").GetString());
    }

    private void AssertOneEvent()
    {
        // Assert.Single fails on zero files or on more than one, and it returns the file.
        var file = Assert.Single(Directory.GetFiles(EventsFolder));
        // The 32 lowercase hex digits match a Guid in "N" format.
        Assert.Matches(@"^\d{21}-[0-9a-f]{32}\.json$", Path.GetFileName(file));
        var envelope = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
        Assert.Equal("native-push", envelope.GetProperty("kind").GetString());
        Assert.Equal("received", envelope.GetProperty("phase").GetString());
        Assert.Equal("windows", envelope.GetProperty("subscriber").GetString());
        Assert.Equal("wns", envelope.GetProperty("provider").GetString());
        Assert.True(envelope.GetProperty("receivedAt").TryGetDateTimeOffset(out _));
    }

    private async Task<string> CreateChannelAsync()
    {
        var (answer, _) = await RunAsync(null, "--channel");
        return new Uri(answer.GetProperty("token").GetString()!).LocalPath;
    }

    private async Task<(JsonElement Answer, int ExitCode)> RunAsync(string? mode, params string[] args)
    {
        var (output, exitCode) = await RunRawAsync(Start(mode, args));
        return (JsonDocument.Parse(output).RootElement, exitCode);
    }

    private Process Start(string? mode, params string[] args)
    {
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PushBroker.dll"));
        args.ToList().ForEach(info.ArgumentList.Add);
        info.Environment["XDG_DATA_HOME"] = dataHome;
        // A null mode becomes an empty string, which matches neither "unsupported" nor "offline",
        // so push counts as supported and online.
        info.Environment["WINDOWSAPPSDK_STANDIN_PUSH"] = mode ?? "";
        return Process.Start(info)!;
    }

    private static async Task<(string Output, int ExitCode)> RunRawAsync(Process process)
    {
        // Output is read to the end before waiting for exit, so a full pipe cannot block the
        // child. After 15 seconds the token cancels both waits, and the exception fails the test
        // instead of letting it hang.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(15));
        var output = await process.StandardOutput.ReadToEndAsync(timeout.Token);
        await process.WaitForExitAsync(timeout.Token);
        return (output, process.ExitCode);
    }
}
