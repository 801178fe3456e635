using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Xunit;
using static SSHBridgeNetwork.Tests.TestApp;

namespace SSHBridgeNetwork.Tests;

/// <summary>
/// Points the update check at a feed served on 127.0.0.1 inside the test.
/// </summary>
public class UpdateTests : IDisposable
{
    private readonly string _path = Environment.GetEnvironmentVariable("PATH") ?? "";
    private HttpListener? _listener;

    public void Dispose()
    {
        _listener?.Close();
        Environment.SetEnvironmentVariable("SSHBRIDGE_UPDATE_URL", null);
        Environment.SetEnvironmentVariable("PATH", _path);
    }

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    // Answers every request with the same status and body.
    private void Serve(int status, string body)
    {
        var url = $"http://127.0.0.1:{FreePort()}/";
        _listener?.Close();
        var listener = _listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                context.Response.StatusCode = status;
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
                context.Response.Close();
            }
        });
        Environment.SetEnvironmentVariable("SSHBRIDGE_UPDATE_URL", url + "releases/latest");
    }

    [AvaloniaFact]
    public async Task NewerReleaseShowsAvailableVersionAndDownloadCloses()
    {
        Serve(200, File.ReadAllText(Path.Combine(StubsDir, "update", "latest.json")));
        Environment.SetEnvironmentVariable("PATH", StubsDir + Path.PathSeparator + _path);
        var main = new MainWindow();
        main.Show();

        var shown = UpdateDialog.ShowFromAsync(main);
        await Until(() => main.OwnedWindows.Count == 1);
        var dialog = (Window)main.OwnedWindows[0];

        Find<TextBlock>(dialog, t => t.Text == "Version 1.2.0 is available.");
        Find<TextBlock>(dialog, t => t.Text == "You have 1.0.0.");
        Click(Button(dialog, "Download"));
        await shown.WaitAsync(TimeSpan.FromSeconds(30));
        Assert.False(dialog.IsVisible);
    }

    [Fact]
    public async Task CheckReportsUpToDateOrError()
    {
        Serve(200, "{\"tag_name\": \"v1.0.0\"}");
        var current = await UpdateService.CheckAsync();
        Assert.Equal(UpdateStatus.UpToDate, current.Status);
        Assert.Equal("1.0.0", current.Installed);

        foreach (var (status, body) in new[] { (500, "{}"), (200, "{\"name\": \"latest\"}") })
        {
            Serve(status, body);
            var failed = await UpdateService.CheckAsync();
            Assert.Equal(UpdateStatus.Error, failed.Status);
            Assert.NotEmpty(failed.Message);
        }

        Environment.SetEnvironmentVariable("SSHBRIDGE_UPDATE_URL", $"http://127.0.0.1:{FreePort()}/");
        var unreachable = await UpdateService.CheckAsync();
        Assert.Equal(UpdateStatus.Error, unreachable.Status);
        Assert.NotEmpty(unreachable.Message);
    }
}
