using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using SSHBridgeNetwork;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(SSHBridgeNetwork.Tests.TestApp))]
// The tests change PATH and other process-wide variables, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SSHBridgeNetwork.Tests;

/// <summary>
/// The program's own App, run headless, and the helpers the tests share.
/// </summary>
public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    public static string StubsDir
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent!;
            return Path.Combine(dir.FullName, "stubs");
        }
    }

    public static T Find<T>(Window window, Func<T, bool> match) =>
        window.GetLogicalDescendants().OfType<T>().First(match);

    public static Button Button(Window window, string label) =>
        Find<Button>(window, b => (b.Content as string) == label);

    public static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Avalonia.Controls.Button.ClickEvent));

    // Waits up to ten seconds for the UI to reach a state.
    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }
}
