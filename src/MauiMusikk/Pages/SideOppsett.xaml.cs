/*
 * Page whose constructor only loads its XAML layout.
 */
namespace MauiMusikk.Pages;

public partial class SideOppsett : ContentPage
{
	public SideOppsett()
	{
		InitializeComponent();
	}
}
