/*
 * Shows the stored PDFs in a searchable list. Each time the page appears, it reloads them from
 * PdfService into allPdfs. Every search, sort, filter or delete clears and refills the bound
 * filteredList, so the view updates through the same ObservableCollection. Tapping an item that
 * has a blob opens PdfViewerPage by its Id.
 */
using System.Collections.ObjectModel;
using MauiMusikk.Data;
using MauiMusikk.Models;
using MauiMusikk.Services;
using Microsoft.Maui.Controls;

namespace MauiMusikk.Pages;

public partial class PdfListPage2 : ContentPage
{
    private readonly PdfService _pdfService = new();
    private readonly AppDbContext _db = new AppDbContext();

    private List<PdfInfo> allPdfs = new();
    private List<PdfInfo> originalList = new();
    ObservableCollection<PdfInfo> filteredList = new();

    public PdfListPage2()
    {
        InitializeComponent();
        // Binding once here works because filteredList is never replaced, only cleared and
        // refilled.
        pdfListView.ItemsSource = filteredList;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        allPdfs = await _pdfService.GetAllAsync();
        // An empty search matches every title, since Contains("") is true, but items whose Tittel
        // is null are left out.
        ApplyFilter("");
    }

    private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
    {
        ApplyFilter(e.NewTextValue);
    }

    private void ApplyFilter(string searchText)
    {
        // Both sides are lowercased, so "vals" matches "Wiener Vals".
        searchText = searchText?.ToLower() ?? "";

        var filtrert = allPdfs
            .Where(p => p.Tittel?.ToLower().Contains(searchText) == true)
        
            .ToList();

        filteredList.Clear();
        foreach (var item in filtrert)
        {
            filteredList.Add(item);
        }
    }

    private void OnSortClicked(object sender, EventArgs e)
    {
        // Only the items shown now are sorted, so an active search stays applied.
        var sortert = filteredList.OrderBy(p => p.Tittel).ToList();
        filteredList.Clear();
        foreach (var item in sortert)
        {
            filteredList.Add(item);
        }
    }

    private void OnFilterDownloadedClicked(object sender, EventArgs e)
    {
        // Works from allPdfs, not from the current search result.
        var kunLastet = allPdfs.Where(p => p.PdfBlob != null && p.PdfBlob.Length > 0).ToList();
        filteredList.Clear();
        foreach (var item in kunLastet)
        {
            filteredList.Add(item);
        }
    }

    private void OnShowAllClicked(object sender, EventArgs e)
    {
        filteredList.Clear();
        foreach (var item in allPdfs)
        {
            filteredList.Add(item);
        }
    }
    private async void OnPdfTapped(object sender, SelectionChangedEventArgs e)
    {
        var valgtPdf = e.CurrentSelection.FirstOrDefault() as PdfInfo;
        // The viewer gets only the Id and loads the file through its own initialized
        // SqliteService.
        if (valgtPdf != null && valgtPdf.PdfBlob != null)
        {

            var sqliteService = new SqliteService();
            await sqliteService.InitAsync();

            await Navigation.PushAsync(new PdfViewerPage(valgtPdf.Id, sqliteService));
        }
        // Clearing the selection lets the same row be tapped again. If this raises the handler
        // again, the empty selection gives null and nothing opens.
        pdfListView.SelectedItem = null;
    }

    private async void OnSlettClicked(object sender, EventArgs e)
    {
        if (sender is Button button && button.CommandParameter is PdfInfo selectedPdf)
        {
            bool bekreft = await DisplayAlert("Bekreft sletting", $"Vil du slette '{selectedPdf.Tittel}'?", "Ja", "Nei");
            if (!bekreft)
                return;

            // The database row is deleted before the in-memory lists, and only after the user
            // answers Ja.
            await _db.DeleteAsync(selectedPdf);
            filteredList.Remove(selectedPdf);
            allPdfs.Remove(selectedPdf);
            originalList.RemoveAll(p => p.Filnavn == selectedPdf.Filnavn);
        }
    }

    
}
