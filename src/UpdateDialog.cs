/*
 * Runs an update check and shows its outcome in a small modal window styled by hand. ShowFromAsync
 * awaits UpdateService.CheckAsync first and only then builds the dialog, so nothing appears until
 * the check has finished. The private constructor turns the result's Status into an icon, a title,
 * a message and a row of buttons. MakeButton and MakeButtonStyle pair up through a class name: a
 * button tagged "primary" or "secondary" picks up the colors of the style registered under that
 * same name.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using System.Threading.Tasks;

namespace SSHBridgeNetwork;

/// Simple dialog presenting the result of an update check.
public sealed class UpdateDialog : Window
{
    /// <summary>
    /// Private, so within this class ShowFromAsync is the way a dialog gets built, always from a
    /// finished check result.
    /// </summary>
    private UpdateDialog(UpdateCheckResult result)
    {
        Title = "Software Update";
        Width = 380;
        // Width stays fixed at 380 while the height follows the content, so a long wrapped error
        // message makes the window taller instead of clipping.
        SizeToContent = SizeToContent.Height;
        CanResize = false;
        Background = new SolidColorBrush(Color.Parse("#0f1021"));
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        // These names must match the class strings passed to MakeButton below, or the buttons keep
        // the theme's default look.
        Styles.Add(MakeButtonStyle("primary", "#5b8ef2", "#7ba2f6", "#ffffff"));
        Styles.Add(MakeButtonStyle("secondary", "#1a1b2e", "#2a2b3e", "#e4e4fc"));

        var title = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
            Foreground = new SolidColorBrush(Color.Parse("#e4e4fc")),
            HorizontalAlignment = HorizontalAlignment.Center,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(16, 12, 16, 6),
        };

        var message = new TextBlock
        {
            FontSize = 11,
            Foreground = new SolidColorBrush(Color.Parse("#8888a0")),
            HorizontalAlignment = HorizontalAlignment.Center,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(16, 0, 16, 16),
        };

        var icon = new TextBlock
        {
            FontSize = 36,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 16, 0, 8),
        };

        // Buttons
        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Center,
            Spacing = 8,
            Margin = new Thickness(16, 0, 16, 16),
        };

        // Every branch sets the icon, title and message texts and adds at least one button that
        // calls Close(), which lets the awaited ShowDialog in ShowFromAsync complete.
        switch (result.Status)
        {
            case UpdateStatus.UpToDate:
                icon.Text = "✓";
                icon.Foreground = new SolidColorBrush(Color.Parse("#51cf66"));
                title.Text = $"Version {result.Installed}";
                message.Text = "Your SSH Bridge Network is up to date.";
                buttons.Children.Add(MakeButton("Close", "primary", () => Close()));
                break;

            case UpdateStatus.Outdated:
                icon.Text = "⬇";
                icon.Foreground = new SolidColorBrush(Color.Parse("#5b8ef2"));
                title.Text = $"Version {result.Available} is available.";
                message.Text = $"You have {result.Installed}.";
                buttons.Children.Add(MakeButton("Cancel", "secondary", () => Close()));
                // The download page is opened before the dialog closes, so one click both starts
                // the download and dismisses the prompt.
                buttons.Children.Add(MakeButton("Download", "primary", () =>
                {
                    UpdateService.OpenDownloadPage();
                    Close();
                }));
                break;

            case UpdateStatus.Error:
                icon.Text = "⚠";
                icon.Foreground = new SolidColorBrush(Color.Parse("#fcc419"));
                title.Text = "Couldn't check for updates";
                message.Text = result.Message;
                buttons.Children.Add(MakeButton("Close", "primary", () => Close()));
                break;
        }

        var panel = new StackPanel();
        panel.Children.Add(icon);
        panel.Children.Add(title);
        panel.Children.Add(message);
        panel.Children.Add(buttons);

        Content = panel;
    }

    /// <summary>
    /// The handler ignores the sender and event arguments and just runs onClick, which keeps the
    /// callers' lambdas free of event parameters.
    /// </summary>
    internal static Button MakeButton(string label, string cls, System.Action onClick)
    {
        var btn = new Button
        {
            Content = label,
            Padding = new Thickness(14, 6),
            FontSize = 12,
            CornerRadius = new CornerRadius(4),
        };
        btn.Classes.Add(cls);
        btn.Click += (_, _) => onClick();
        return btn;
    }

    /// <summary>
    /// Returns one selector-less Style that wraps two nested styles, so a single Styles.Add
    /// registers both the normal and the hover colors. The nested selectors reach the
    /// ContentPresenter inside the Button template, the part that paints the button face.
    /// </summary>
    internal static Style MakeButtonStyle(string cls, string bg, string hoverBg, string fg)
    {
        var style = new Style(x => x
            .OfType<Button>()
            .Class(cls)
            .Template()
            .OfType<ContentPresenter>());
        style.Setters.Add(new Setter(ContentPresenter.BackgroundProperty, new SolidColorBrush(Color.Parse(bg))));
        style.Setters.Add(new Setter(ContentPresenter.ForegroundProperty, new SolidColorBrush(Color.Parse(fg))));

        // Added after the base style so that, while the pointer is over the button, its hoverBg
        // replaces bg.
        var hover = new Style(x => x
            .OfType<Button>()
            .Class(cls)
            .Class(":pointerover")
            .Template()
            .OfType<ContentPresenter>());
        hover.Setters.Add(new Setter(ContentPresenter.BackgroundProperty, new SolidColorBrush(Color.Parse(hoverBg))));
        hover.Setters.Add(new Setter(ContentPresenter.ForegroundProperty, new SolidColorBrush(Color.Parse(fg))));

        var parentStyle = new Style();
        parentStyle.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new SolidColorBrush(Color.Parse(bg))));
        parentStyle.Children.Add(style);
        parentStyle.Children.Add(hover);

        return parentStyle;
    }

    /// Checks for updates and shows the result in a dialog owned by the given window.
    public static async Task ShowFromAsync(Window owner)
    {
        var result = await UpdateService.CheckAsync();
        var dialog = new UpdateDialog(result);
        // ShowDialog is modal to owner, which CenterOwner in the constructor also uses for
        // placement; the returned task completes once the dialog closes.
        await dialog.ShowDialog(owner);
    }
}
