/*
 * Lets the user pick a PDF, reads the whole file into memory and saves it with a title and file
 * name through the service. Picking sets the file name, the label, a default title and the byte
 * array. Saving needs a pick first: without one it shows an alert and stops.
 */
using MauiMusikk.Services;
using MauiMusikk.Models;
namespace MauiMusikk.Pages;

public partial class PdfRegisterPage : ContentPage
{
    private PdfService _service = new();
    private string _filnavn = string.Empty;
    /// <summary>
    /// Null until a file is picked, and replaced on every successful pick, so saving always uses
    /// the latest file.
    /// </summary>
    private byte[]? _valgtPdfBlob;

    public PdfRegisterPage()
    {
        InitializeComponent();
    }

    private async void OnSaveClicked(object sender, EventArgs e)
    {
        // Stops a save before any pick, and also stops an empty file, whose copy gives a
        // zero-length array.
        if (_valgtPdfBlob == null || _valgtPdfBlob.Length == 0)
        {
            await DisplayAlert("Feil", "Ingen PDF valgt", "OK");
            return;
        }

        // The title comes from the entry, so any edit the user makes after picking overrides the
        // default taken from the file name; EscapeDataString turns a space into %20, so file names
        // with spaces still give a valid path.
        var p = new PdfInfo
        {
            Tittel = tittelEntry.Text,
            Filnavn = _filnavn,
            ServerUrl = $"https://noter.example/files/Musikk/{Uri.EscapeDataString(_filnavn)}",
            LastNedTid = DateTime.Now,
            PdfBlob = _valgtPdfBlob
        };

        try
        {
            await _service.AddAsync(p);
            await DisplayAlert("OK", "PDF lagret i database med Blob", "OK");
            // The page closes only after AddAsync returns; if it throws, the user stays here and
            // sees the message.
            await Navigation.PopAsync();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Feil", ex.Message, "OK");
        }
    }

    private async void OnVelgFilClicked(object sender, EventArgs e)
    {
        try
        {
            var result = await FilePicker.Default.PickAsync(new PickOptions
            {
                PickerTitle = "Velg en PDF-fil",
                FileTypes = FilePickerFileType.Pdf
            });

            // A cancelled picker returns null, which leaves the previous file name, title and
            // bytes unchanged.
            if (result != null)
            {
                _filnavn = result.FileName;
                filnavnLabel.Text = _filnavn;
                // For example, "Song.pdf" becomes the title "Song".
                tittelEntry.Text = Path.GetFileNameWithoutExtension(_filnavn);
                // The file is copied into a byte array because both streams are disposed at the
                // end of this block, but the bytes are still needed when the user saves.
                using var stream = await result.OpenReadAsync();
                using var ms = new MemoryStream();
                await stream.CopyToAsync(ms);
                _valgtPdfBlob = ms.ToArray();
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Feil", $"Kunne ikke hente fil: {ex.Message}", "OK");
        }
    }
}
