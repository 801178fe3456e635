using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace SSHBridgeNetwork;

/// <summary>
/// Main window: holds the daemon service and opens the connect and update dialogs.
/// </summary>
public class MainWindow : Window
{
    private readonly DaemonService _daemon = new();

    public MainWindow()
    {
        Title = "SSH Bridge Network";
        Width = 320;
        SizeToContent = SizeToContent.Height;
        Background = new SolidColorBrush(Color.Parse("#0f1021"));
        WindowStartupLocation = WindowStartupLocation.CenterScreen;

        // The same button looks as the dialogs.
        Styles.Add(UpdateDialog.MakeButtonStyle("primary", "#6366f1", "#5558e6", "#ffffff"));
        Styles.Add(UpdateDialog.MakeButtonStyle("secondary", "#1a1b2e", "#2a2b3e", "#e4e4fc"));

        Content = new StackPanel
        {
            Margin = new Thickness(24),
            Spacing = 12,
            Children =
            {
                new TextBlock
                {
                    Text = "SSH Bridge Network",
                    FontSize = 16,
                    FontWeight = FontWeight.SemiBold,
                    Foreground = new SolidColorBrush(Color.Parse("#e4e4fc")),
                    HorizontalAlignment = HorizontalAlignment.Center
                },
                UpdateDialog.MakeButton("Connect…", "primary",
                    async () => await new AuthKeyDialog(_daemon).ShowDialog<bool>(this)),
                UpdateDialog.MakeButton("Check for Updates", "secondary",
                    async () => await UpdateDialog.ShowFromAsync(this))
            }
        };
    }
}
