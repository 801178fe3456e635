using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;

namespace SSHBridgeNetwork;

public enum UpdateStatus { UpToDate, Outdated, Error }

/// <summary>
/// Checks the release feed for a newer version and opens its download page.
/// </summary>
public static class UpdateService
{
    // A release build sets the real feed address here; SSHBRIDGE_UPDATE_URL overrides it.
    private const string FeedUrl = "https://updates.sshbridge.example/releases/latest";

    // The page of the release that the last check found.
    private static string _downloadUrl = "";

    /// <summary>
    /// Never throws: any failure comes back as an Error result with a short message.
    /// </summary>
    public static async Task<UpdateCheckResult> CheckAsync()
    {
        var installed = typeof(UpdateService).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
            // Release feeds refuse requests without a User-Agent.
            http.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("SSHBridgeNetwork", installed));
            var url = Environment.GetEnvironmentVariable("SSHBRIDGE_UPDATE_URL");
            using var response = await http.GetAsync(string.IsNullOrEmpty(url) ? FeedUrl : url);
            response.EnsureSuccessStatusCode();
            using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            if (!doc.RootElement.TryGetProperty("tag_name", out var tag))
                return new UpdateCheckResult { Status = UpdateStatus.Error, Installed = installed, Message = "The release feed has no tag_name." };
            var available = Version.Parse((tag.GetString() ?? "").TrimStart('v'));
            if (available <= Version.Parse(installed))
                return new UpdateCheckResult { Status = UpdateStatus.UpToDate, Installed = installed };
            _downloadUrl = doc.RootElement.TryGetProperty("html_url", out var page) ? page.GetString() ?? "" : "";
            return new UpdateCheckResult { Status = UpdateStatus.Outdated, Installed = installed, Available = available.ToString() };
        }
        catch (Exception ex)
        {
            return new UpdateCheckResult { Status = UpdateStatus.Error, Installed = installed, Message = ex.Message };
        }
    }

    /// <summary>
    /// Opens the last found release page in the desktop's browser; a failure is logged, not thrown.
    /// </summary>
    public static void OpenDownloadPage()
    {
        try
        {
            Process.Start(new ProcessStartInfo(_downloadUrl) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            Program.Log($"UpdateService: could not open {_downloadUrl} — {ex.Message}");
        }
    }
}
