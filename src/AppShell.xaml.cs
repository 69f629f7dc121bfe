/*
 * Registers SettingsPage and UserGuidePage as routes, so Shell navigation can push them by name.
 */
namespace Bowling;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
        Routing.RegisterRoute(nameof(SettingsPage), typeof(SettingsPage));
        Routing.RegisterRoute(nameof(UserGuidePage), typeof(UserGuidePage));
    }
}
