/*
 * Shows a fixed-size window that collects a device name and an auth key and asks the daemon
 * service to join the network with them. The Connect handler checks the key and turns the name
 * into a hostname label. It then locks the form and calls ConnectWithAuthKey off the UI thread.
 * After that it polls GetStatus through WaitForConnectedStatus until the link reports connected or
 * six tries run out. Only on success are DeviceName, AuthKey and Connected filled in and the
 * window closed with true; Cancel closes with false.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Styling;

namespace SSHBridgeNetwork;

public class AuthKeyDialog : Window
{
    /// <summary>
    /// Default instance used when the parameterless constructor is called directly; the other
    /// constructor replaces it after the shared UI setup has run.
    /// </summary>
    private readonly DaemonService _daemon = new();
    /// <summary>
    /// These three stay at their defaults unless a connection succeeds, so a caller reading them
    /// after the window closes can tell a cancelled or failed attempt from a good one.
    /// </summary>
    public string DeviceName { get; private set; } = "";
    public string AuthKey { get; private set; } = "";
    public bool Connected { get; private set; }

    // Sanitize a string into a valid DNS/hostname label (lowercase letters, digits, hyphen).
    private static string SanitizeHostname(string raw)
    {
        // Empty input, and input that cleans down to nothing at the end, both fall back to the
        // same default name.
        if (string.IsNullOrEmpty(raw)) return "sshbridge-device";
        var sb = new System.Text.StringBuilder(raw.Length);
        // Any character outside a-z, 0-9 and hyphen becomes a hyphen rather than being dropped, so
        // word breaks survive; for example "My_PC!!" becomes "my-pc--", collapses to "my-pc-" and
        // trims to "my-pc".
        foreach (char c in raw.ToLowerInvariant())
        {
            if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-')
                sb.Append(c);
            else
                sb.Append('-');
        }
        var s = sb.ToString();
        // Collapse repeated hyphens
        while (s.Contains("--")) s = s.Replace("--", "-");
        s = s.Trim('-');
        // 63 is the DNS label length limit; trimming the end again keeps a cut that lands just
        // after a hyphen from leaving a trailing one.
        if (s.Length > 63) s = s.Substring(0, 63).TrimEnd('-');
        return string.IsNullOrEmpty(s) ? "sshbridge-device" : s;
    }

    /// <summary>
    /// Runs the parameterless constructor first to build the whole UI, then swaps in the caller's
    /// daemon; the Connect handler reads _daemon only when clicked, so it uses the replaced
    /// instance.
    /// </summary>
    public AuthKeyDialog(DaemonService daemon) : this()
    {
        _daemon = daemon;
    }

    public AuthKeyDialog()
    {
        Title = "Connect to Network";
        Width = 400;
        Height = 320;
        CanResize = false;
        Background = new SolidColorBrush(Color.Parse("#0f1021"));
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        ShowInTaskbar = false;

        // Button styles
        Styles.Add(new Avalonia.Styling.Style(x => x.OfType<Button>().Class("primary")
            .Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, new SolidColorBrush(Color.Parse("#6366f1"))),
                new Setter(ContentPresenter.ForegroundProperty, Brushes.White)
            }
        });
        // Hover variants target the same ContentPresenter inside the button template as the base
        // styles, so the hover colour lands on the element that draws the base colour.
        Styles.Add(new Avalonia.Styling.Style(x => x.OfType<Button>().Class("primary").Class(":pointerover")
            .Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, new SolidColorBrush(Color.Parse("#5558e6"))),
                new Setter(ContentPresenter.ForegroundProperty, Brushes.White)
            }
        });
        Styles.Add(new Avalonia.Styling.Style(x => x.OfType<Button>().Class("secondary")
            .Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, new SolidColorBrush(Color.Parse("#1a1b2e"))),
                new Setter(ContentPresenter.ForegroundProperty, new SolidColorBrush(Color.Parse("#e4e4fc")))
            }
        });
        Styles.Add(new Avalonia.Styling.Style(x => x.OfType<Button>().Class("secondary").Class(":pointerover")
            .Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, new SolidColorBrush(Color.Parse("#2a2b3e"))),
                new Setter(ContentPresenter.ForegroundProperty, new SolidColorBrush(Color.Parse("#e4e4fc")))
            }
        });
        // Pins the TextBox foreground to the same light colour in the focus and hover states, so
        // the text colour does not change with those states.
        Styles.Add(new Avalonia.Styling.Style(x => x.OfType<TextBox>().Class(":focus"))
        {
            Setters = { new Setter(TemplatedControl.ForegroundProperty, new SolidColorBrush(Color.Parse("#e4e4fc"))) }
        });
        Styles.Add(new Avalonia.Styling.Style(x => x.OfType<TextBox>().Class(":pointerover"))
        {
            Setters = { new Setter(TemplatedControl.ForegroundProperty, new SolidColorBrush(Color.Parse("#e4e4fc"))) }
        });

        // The machine name goes through the same sanitizing as the entered name will, so the
        // prefilled value is already what would be sent.
        var defaultDeviceName = SanitizeHostname(Environment.MachineName ?? "");

        var nameInput = new TextBox
        {
            Text = defaultDeviceName,
            Watermark = "my-device",
            Background = new SolidColorBrush(Color.Parse("#1a1b2e")),
            Foreground = new SolidColorBrush(Color.Parse("#e4e4fc")),
            BorderBrush = new SolidColorBrush(Color.Parse("#2a2b3e")),
            FontSize = 13,
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(10, 8)
        };

        var keyInput = new TextBox
        {
            Watermark = "Paste your auth key here...",
            Background = new SolidColorBrush(Color.Parse("#1a1b2e")),
            Foreground = new SolidColorBrush(Color.Parse("#e4e4fc")),
            BorderBrush = new SolidColorBrush(Color.Parse("#2a2b3e")),
            FontSize = 13,
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(10, 8)
        };

        // Progress messages show in amber here and errors in red below; both stay hidden until the
        // handler has something to report.
        var statusText = new TextBlock
        {
            Foreground = new SolidColorBrush(Color.Parse("#fcc419")),
            FontSize = 11,
            IsVisible = false,
            TextWrapping = TextWrapping.Wrap
        };

        var errorText = new TextBlock
        {
            Foreground = new SolidColorBrush(Color.Parse("#ff6b6b")),
            FontSize = 11,
            IsVisible = false,
            TextWrapping = TextWrapping.Wrap
        };

        var btnCancel = new Button
        {
            Content = "Cancel",
            Classes = { "secondary" },
            CornerRadius = new CornerRadius(8),
            FontSize = 13,
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
            HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Center,
            Padding = new Thickness(0, 10)
        };
        // Closing with false gives the caller a false dialog result.
        btnCancel.Click += (s, e) => Close(false);

        var btnConnect = new Button
        {
            Content = "Connect",
            Classes = { "primary" },
            CornerRadius = new CornerRadius(8),
            FontSize = 13,
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
            HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Center,
            Padding = new Thickness(0, 10)
        };
        btnConnect.Click += async (s, e) =>
        {
            // A whitespace-only key counts as missing; this check runs before anything is locked,
            // so the user can correct it at once.
            var key = (keyInput.Text ?? "").Trim();
            if (string.IsNullOrEmpty(key))
            {
                errorText.Text = "Auth key is required";
                errorText.IsVisible = true;
                return;
            }
            // The name is optional in effect: an empty or all-symbol entry is sanitized to the
            // default name.
            var name = SanitizeHostname((nameInput.Text ?? "").Trim());
            // All inputs and both buttons are locked so a second click or an edit cannot start
            // another connect while one is in flight.
            btnConnect.Content = "Connecting...";
            btnConnect.IsEnabled = false;
            btnCancel.IsEnabled = false;
            nameInput.IsEnabled = false;
            keyInput.IsEnabled = false;
            errorText.IsVisible = false;
            statusText.Text = "Connecting to SSH Bridge Network...";
            statusText.IsVisible = true;
            try
            {
                Program.Log($"AuthKeyDialog: connecting device={name}");
                // Task.Run keeps the daemon call off the UI thread; the await resumes on the UI
                // context, so the controls below can be updated directly.
                var result = await Task.Run(() => _daemon.ConnectWithAuthKey(key, name));
                Program.Log($"AuthKeyDialog: connect result='{result}'");
                // Only a result starting with "error", in any letter case, counts as a failure;
                // anything else, including an empty or null result, moves on to polling status.
                if (!string.IsNullOrEmpty(result) && result.StartsWith("error", StringComparison.OrdinalIgnoreCase))
                {
                    statusText.IsVisible = false;
                    errorText.Text = result;
                    errorText.IsVisible = true;
                    Program.Log($"AuthKeyDialog: connection failed — {result}");
                }
                else
                {
                    statusText.Text = "Waiting for network connection...";
                    // A successful connect call is not taken as proof of being online; the status
                    // must report connected before the dialog accepts it.
                    bool ok = await WaitForConnectedStatus();
                    if (ok)
                    {
                        DeviceName = name;
                        AuthKey = key;
                        Connected = true;
                        statusText.Foreground = new SolidColorBrush(Color.Parse("#51cf66"));
                        statusText.Text = "Connected!";
                        Program.Log("AuthKeyDialog: success");
                        // The one-second pause leaves "Connected!" visible before the window
                        // closes with true.
                        await Task.Delay(1000);
                        Close(true);
                    }
                    else
                    {
                        statusText.IsVisible = false;
                        errorText.Text = "Connection is not online yet. Check your auth key or try Refresh.";
                        errorText.IsVisible = true;
                        Program.Log("AuthKeyDialog: connection did not become online");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from either the connect call or the status polling end up here and
                // are shown with their message.
                statusText.IsVisible = false;
                errorText.Text = $"Error: {ex.Message}";
                errorText.IsVisible = true;
                Program.Log($"AuthKeyDialog: exception — {ex}");
            }
            // Reached after every path through the try block, so after a failure the form is
            // unlocked for another attempt.
            btnConnect.Content = "Connect";
            btnConnect.IsEnabled = true;
            btnCancel.IsEnabled = true;
            nameInput.IsEnabled = true;
            keyInput.IsEnabled = true;
        };

        // The fixed 12-pixel middle column is the gap between two equal-width buttons.
        var buttonGrid = new Grid
        {
            ColumnDefinitions = ColumnDefinitions.Parse("*,12,*"),
            Margin = new Thickness(0, 8, 0, 0)
        };
        Grid.SetColumn(btnCancel, 0);
        Grid.SetColumn(btnConnect, 2);
        buttonGrid.Children.Add(btnCancel);
        buttonGrid.Children.Add(btnConnect);

        // Children stack in this order, so the status and error lines sit just above the buttons.
        Content = new StackPanel
        {
            Margin = new Thickness(24),
            Spacing = 10,
            Children =
            {
                new TextBlock
                {
                    Text = "Connect to SSH Bridge Network",
                    FontSize = 16,
                    FontWeight = FontWeight.SemiBold,
                    Foreground = new SolidColorBrush(Color.Parse("#e4e4fc"))
                },
                new TextBlock
                {
                    Text = "Enter the device name and auth key from your SSH Bridge dashboard (Add Device).",
                    FontSize = 11,
                    Foreground = new SolidColorBrush(Color.Parse("#8888a0")),
                    TextWrapping = TextWrapping.Wrap
                },
                new TextBlock
                {
                    Text = "Device Name",
                    FontSize = 11,
                    FontWeight = FontWeight.Medium,
                    Foreground = new SolidColorBrush(Color.Parse("#8888a0"))
                },
                nameInput,
                new TextBlock
                {
                    Text = "Auth Key",
                    FontSize = 11,
                    FontWeight = FontWeight.Medium,
                    Foreground = new SolidColorBrush(Color.Parse("#8888a0"))
                },
                keyInput,
                statusText,
                errorText,
                buttonGrid
            }
        };

    }

    private async Task<bool> WaitForConnectedStatus()
    {
        // Up to six polls, each after a one-second wait, so a link that never comes up is reported
        // after roughly six seconds plus the time of the status calls; returns true on the first
        // poll that reports connected.
        for (int attempt = 0; attempt < 6; attempt++)
        {
            await Task.Delay(1000);
            // GetStatus also runs via Task.Run so the wait loop never blocks the UI thread.
            var s = await Task.Run(() => _daemon.GetStatus());
            if (s.IsConnected)
                return true;
        }
        return false;
    }
}
