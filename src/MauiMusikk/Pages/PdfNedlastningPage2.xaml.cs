/*
 * Fetches a JSON list of file names from the archive API and turns each name into a PdfInfo titled
 * by the name without its extension. The items are shown sorted and searchable through
 * filteredList. Pressing download fetches that file's bytes and stores them, with the URL and
 * time, on the same PdfInfo. The PdfInfo is then saved through AppDbContext. The server address
 * comes from the MUSIKKARKIV_URL environment variable when it is set.
 */
using System.Collections.ObjectModel;
using System.Net.Http.Json;
using MauiMusikk.Data;
using MauiMusikk.Models;
using Microsoft.Maui.Controls;

namespace MauiMusikk.Pages;

public partial class PdfNedlastningPage2 : ContentPage
{
    private readonly HttpClient _http = new();
    private readonly AppDbContext _db = new AppDbContext();

    /// <summary>
    /// The variable is read on every access, so a changed value takes effect on the next request.
    /// </summary>
    private static string BaseUrl => (Environment.GetEnvironmentVariable("MUSIKKARKIV_URL") ?? "https://musikkarkiv.example") + "/files/Musikk/";
    private static string JsonUrl => (Environment.GetEnvironmentVariable("MUSIKKARKIV_URL") ?? "https://musikkarkiv.example") + "/api/pdf/list";

    private List<PdfInfo> originalList = new();
    ObservableCollection<PdfInfo> filteredList = new();

    #region NavnKonvensjon
    // BaseUrl  := hvor PDF filene til nedlastning er  
    // JsonUrl  := URL til API med liste over alle PDF filnavnene  
    // intern metode: LastInnListeAsync()   :=  laster inn Json-liste over PDF filnavnene
    #endregion

    public PdfNedlastningPage2()
    {
        InitializeComponent();
        // The load is started without being awaited, so the constructor returns before the list
        // arrives. Errors are caught inside and shown as an alert.
        LastInnListeAsync();
    }

    private async Task LastInnListeAsync()
    {
        try
        {
            var filer = await _http.GetFromJsonAsync<List<string>>(JsonUrl);

            originalList.Clear();
            filteredList.Clear();

            foreach (var filnavn in filer)
            {
                var pdf = new PdfInfo
                {
                    Tittel = Path.GetFileNameWithoutExtension(filnavn),
                    Filnavn = filnavn
                };
                originalList.Add(pdf);
            }

            OppdaterFiltrertListe("");
        }
        catch (Exception ex)
        {
            await DisplayAlert("Feil", "Kunne ikke hente liste: " + ex.Message, "OK");
        }
    }

    // Søkefunksjonalitet for PDF-listen
    private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
    {
        // Lowercasing here matters, because OppdaterFiltrertListe lowercases only the titles, not
        // the search text.
        string søk = e.NewTextValue?.ToLower() ?? "";
        OppdaterFiltrertListe(søk);
    }

    private void OppdaterFiltrertListe(string søk)
    {
        // An empty search keeps every item, and results are always sorted by title.
        var result = originalList
            .Where(p => p.Tittel.ToLower().Contains(søk))
            .OrderBy(p => p.Tittel)
            .ToList();

        filteredList.Clear();
        foreach (var item in result)
        {
            filteredList.Add(item); 
        }

        pdfListView.ItemsSource = filteredList;
    }

    // Sikrer at pdf-filen blir lagt til i listen over nedlastede filer
    async void OnLastNedClicked(object sender, EventArgs e)
    {
        if (sender is Button button && button.CommandParameter is PdfInfo pdf)
        {
            try
            {
                // Escaping keeps spaces and other characters valid in the path, so "Min sang.pdf"
                // becomes "Min%20sang.pdf".
                string url = BaseUrl + Uri.EscapeDataString(pdf.Filnavn);
                var data = await _http.GetByteArrayAsync(url);

                // These fields are set only after the download has succeeded, so a failed request
                // leaves the PdfInfo unchanged.
                pdf.ServerUrl = url;
                pdf.LastNedTid = DateTime.Now;
                pdf.PdfBlob = data;

                // InitAsync runs before each save, so the database is ready even on the first
                // download.
                await _db.InitAsync(); // ✅ init database her
                await _db.AddAsync(pdf);

                await DisplayAlert("Lagret", $"{pdf.Filnavn} er lastet ned og lagret", "OK");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Feil", "Feil ved nedlasting: " + ex.Message, "OK");
            }
        }
    }

   
}
