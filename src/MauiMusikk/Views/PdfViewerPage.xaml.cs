/*
 * Shows a stored PDF with its saved annotations, and lets the user save new annotations and a
 * separate editor note. The PDF bytes and the annotation JSON are read through the context and
 * written back after a fresh read of the row. The editor note is read and written through the
 * SQLite service. OnAppearing reloads the note each time the page is shown.
 */
using System.ComponentModel;
using System.Text;
using MauiMusikk.Data;
using MauiMusikk.Models;
using Syncfusion.Maui.PdfViewer;
using Syncfusion.Pdf.Parsing;

namespace MauiMusikk.Pages;

public partial class PdfViewerPage : ContentPage
{
    readonly AppDbContext _db = new AppDbContext();
    int _pdfId;
    private PdfInfo? _pdf;

    private PdfInfo? _pdfInfo;
	private readonly SqliteService _sqliteService;

    public PdfViewerPage(int pdfId, SqliteService sqliteService)
    {
        InitializeComponent();
        // Loading waits for the Loaded event, which fires after the constructor returns, so _pdfId
        // is already set when LoadPdfAsync runs.
        Loaded += async (s, e) => await LoadPdfAsync();
		_pdfId = pdfId;
        LoadPdfInfo(pdfId);
		_sqliteService = sqliteService;
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();

		// Hente notatdata etter at vinduet er helt lastet inn
		var pdfInfo = await _sqliteService.GetByIdAsync(_pdfId);
		if (pdfInfo != null)
		{
			noteEditor.Text = pdfInfo.NoteAdministrasjonNavn;
		}
		else
		{
			await DisplayAlert("Feil", "Kunne ikke finne editor data.", "OK");
		}
	}
	private async Task LoadPdfAsync()
    {
        // sørg for at databasen er klar
        await _db.InitAsync();

        // last PDF-oppføringen fra databasen
        _pdf =  await _db.GetByIdAsync(_pdfId);
        if (_pdf?.PdfBlob != null)
        {
            // lag en stream for vieweren
            Stream pdfStream = new MemoryStream(_pdf.PdfBlob);
            pdfViewer.DocumentSource = pdfStream;

            // Annotations can only be imported once the document has loaded, so the import waits
            // for this event; JSON that is empty or only whitespace skips the import.
            pdfViewer.DocumentLoaded += async (s, e) =>
            {
                if (!string.IsNullOrWhiteSpace(_pdf.AnnotationJson))
                {
                    try
                    {
                        // The stored JSON string is turned back into UTF-8 bytes because the
                        // import reads from a stream.
                        using var annotationStream = new MemoryStream(Encoding.UTF8.GetBytes(_pdf.AnnotationJson));
                            
                        await pdfViewer.ImportAnnotationsAsync(annotationStream, AnnotationDataFormat.Json);
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Feil", $"Klarte ikke å importere notater: {ex.Message}", "OK");
                    }
                }
            };
        }
        else
        {
            await DisplayAlert("Feil", "PDF ikke funnet i lokal database.", "OK");
        }
    }

    private void VStackLayout_SizeChanged(object sender, EventArgs e)
    {
        // sørger fot å endre høyden på PdfViewer når StackLayout endres
        if (sender is VerticalStackLayout stackLayout && pdfViewer.VerticalOptions == LayoutOptions.Fill)
        {
            // Only a viewer set to Fill follows the layout's height; other vertical options keep
            // their own size.
            pdfViewer.HeightRequest = stackLayout.Height;
        }
    }

    // eksempel: lagre notater ned til databasen
    private async void OnSaveAnnotationsClicked(object sender, EventArgs e)
    {
        if (_pdf == null || pdfViewer == null)
            return;

        using (MemoryStream memoryStream = new MemoryStream())
        {
            await pdfViewer.ExportAnnotationsAsync(memoryStream, AnnotationDataFormat.Json);
                
            // Rewinds after the export; otherwise the reader starts at the end and returns an
            // empty string.
            memoryStream.Position = 0;
            using (StreamReader reader = new StreamReader(memoryStream))
            {
                string jsonString = await reader.ReadToEndAsync();
                
                // If the lookup returns null, the copy loaded at start is updated instead.
                _pdf = await _db.GetByIdAsync(_pdfId) ?? _pdf; // ny rad, så lagret noteadm ikke skrives over
                _pdf.AnnotationJson = jsonString;
                    
                await _db.UpdateAsync(_pdf);
                await DisplayAlert("Lagring", "Notater lagret.", "OK");
            }
        }
    }

    /// <summary>
    /// Creates its own service because the constructor calls this before _sqliteService is
    /// assigned.
    /// </summary>
    private async void LoadPdfInfo(int id)
	{
		var sqliteService = new SqliteService();
		_pdfInfo = await sqliteService.GetByIdAsync(id);

		if (_pdfInfo != null)
		{
			noteEditor.Text = _pdfInfo.NoteAdministrasjonNavn;
		}
	}
	private async void OnEditorSaveClicked(object sender, EventArgs e)
	{
        // Reads the row fresh so that only the note field changes; if no row is found, nothing is
        // saved and no alert is shown.
        var pdfInfo = await _sqliteService.GetByIdAsync(_pdfId);

		if (pdfInfo != null)
		{
			pdfInfo.NoteAdministrasjonNavn = noteEditor.Text;
			await _sqliteService.UpdateAsync(pdfInfo);
			await DisplayAlert("Lagret", "Editor notatene er lagret.", "OK");
		}
	}
}
