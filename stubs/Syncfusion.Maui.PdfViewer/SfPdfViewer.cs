// Stand-in for Syncfusion's MAUI PDF viewer (Syncfusion.Maui.PdfViewer and the hosting call of
// Syncfusion.Maui.Core), which is not served here. The viewer is a renderer, so this one draws nothing:
// it keeps the document stream, raises DocumentLoaded after the source is set, and keeps the annotation
// JSON that it imports and writes it back on export. It asks for no licence key.
using System.Text;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Syncfusion.Maui.PdfViewer
{
    public enum AnnotationDataFormat { Json }

    public class SfPdfViewer : View
    {
        object _documentSource;
        string _annotasjoner = "";
        public event EventHandler<EventArgs> DocumentLoaded;

        public object DocumentSource
        {
            get => _documentSource;
            set
            {
                _documentSource = value;
                MeldFraLastet();
            }
        }

        async void MeldFraLastet()
        {
            await Task.Yield();
            DocumentLoaded?.Invoke(this, EventArgs.Empty);
        }

        public async Task ImportAnnotationsAsync(Stream stream, AnnotationDataFormat format)
            => _annotasjoner = await new StreamReader(stream).ReadToEndAsync();

        public Task ExportAnnotationsAsync(Stream stream, AnnotationDataFormat format)
            => stream.WriteAsync(Encoding.UTF8.GetBytes(_annotasjoner)).AsTask();
    }
}

namespace Syncfusion.Maui.Core.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder ConfigureSyncfusionCore(this MauiAppBuilder builder) => builder;
    }
}

// The viewer page imports this namespace (Syncfusion.Pdf) and calls nothing of it.
namespace Syncfusion.Pdf.Parsing
{
    internal static class Navnerom { }
}
