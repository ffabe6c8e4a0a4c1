/*
 * Defines the application's root Shell, whose contents come from its XAML markup.
 */
namespace MauiMusikk;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
    }
}
