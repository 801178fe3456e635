using System.Linq;
using Avalonia.Headless.XUnit;
using Xunit;
using static SSHBridgeNetwork.Tests.TestApp;

namespace SSHBridgeNetwork.Tests;

public class MainWindowTests
{
    [AvaloniaFact]
    public void ConnectButtonOpensAuthKeyDialogOwnedByMainWindow()
    {
        var main = new MainWindow();
        main.Show();

        Click(Button(main, "Connect…"));

        var dialog = Assert.IsType<AuthKeyDialog>(main.OwnedWindows.Single());
        Assert.True(dialog.IsVisible);
        dialog.Close();
    }
}
