// Stand-in for the MAUI platform (Android, iOS, Windows), which is not here: it builds the app through
// MauiProgram.CreateMauiApp, runs it on one thread as MAUI's UI thread does, prints the page in view once
// the app is idle, and takes one command a line from standard input (README: "The host's commands").
using System.Collections.Concurrent;
using MauiMusikk;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.PdfViewer;

var ui = new UiTraad();
SynchronizationContext.SetSynchronizationContext(ui);
var app = (Application)MauiProgram.CreateMauiApp().Services.GetService(typeof(Application));
var shell = (Shell)app.MainPage;
shell.ShowTab(0);
while (true)
{
    ui.KjorTilLedig();
    Skriv(shell.CurrentPage);
    var linje = Console.ReadLine();
    if (linje is null or "quit")
        break;
    var ord = linje.Split(' ', 3);
    var side = shell.CurrentPage;
    try
    {
        switch (ord[0])
        {
            case "tab":
                shell.ShowTab(int.Parse(ord[1]) - 1);
                break;
            case "back":
                shell.PopAsync();
                break;
            case "type":
                Alle(side).OfType<InputView>().First(i => i.StyleId == ord[1]).Text = ord.Length > 2 ? ord[2] : "";
                break;
            case "tap" when ord.Length > 2 && int.TryParse(ord[1], out var rad):
                Alle(Rader(Alle(side).OfType<CollectionView>().First())[rad]).OfType<Button>().First(b => b.Text.Contains(ord[2])).SendClicked();
                break;
            case "tap":
                Alle(side).OfType<Button>().First(b => b.Text.Contains(linje[4..])).SendClicked();
                break;
            case "select":
                var liste = Alle(side).OfType<CollectionView>().First();
                liste.SelectedItem = liste.ItemsSource.Cast<object>().ElementAt(int.Parse(ord[1]));
                break;
            default:
                Console.WriteLine("? ukjent kommando: " + linje);
                break;
        }
    }
    catch (Exception feil)
    {
        Console.WriteLine($"? {linje}: {feil.Message}");
    }
}

// Title, then in order each label, entry or editor, button, the list's rows and the viewer's document.
static void Skriv(Page side)
{
    Console.WriteLine($"== {side.Title}");
    foreach (var element in Alle(side))
    {
        if (element is CollectionView liste)
        {
            var rader = Rader(liste);
            for (var i = 0; i < rader.Count; i++)
                Console.WriteLine($"{i}: {string.Join(" ", Alle(rader[i]).Select(Tekst).OfType<string>())}");
        }
        else if (Tekst(element) is { } tekst)
            Console.WriteLine(tekst);
    }
}

static string Tekst(Element element) => element switch
{
    Label label => label.Text,
    InputView input => $"{input.StyleId}: \"{input.Text}\"",
    Button knapp => $"({knapp.Text})",
    SfPdfViewer viewer => $"{viewer.StyleId}: {(viewer.DocumentSource as Stream)?.Length ?? 0} bytes",
    _ => null,
};

static IEnumerable<Element> Alle(Element element) => element.GetVisualChildren().SelectMany(Alle).Prepend(element);

static List<View> Rader(CollectionView liste) => liste.ItemsSource?.Cast<object>().Select(item =>
{
    var rad = (View)liste.ItemTemplate.CreateContent();
    rad.BindingContext = item;
    return rad;
}).ToList() ?? [];

// MAUI's UI thread: runs what is posted to it, one at a time.
sealed class UiTraad : SynchronizationContext
{
    readonly BlockingCollection<(SendOrPostCallback Arbeid, object Tilstand)> _ko = new();
    int _aapneHandlere;

    /// <summary>
    /// Send is not overridden, so it runs the callback at once on the calling thread, as the base
    /// SynchronizationContext does. A UI thread's context would run it on that thread instead.
    /// </summary>
    public override void Post(SendOrPostCallback d, object state) => _ko.Add((d, state));
    public override void OperationStarted() => Interlocked.Increment(ref _aapneHandlere);
    public override void OperationCompleted() => Interlocked.Decrement(ref _aapneHandlere);

    // Idle: nothing queued, no async void handler still running, and nothing posted for half a second
    // (an awaited call posts the rest of its method here when it ends).
    public void KjorTilLedig()
    {
        while (_ko.TryTake(out var arbeid, _aapneHandlere > 0 ? 100_000 : 500))
            arbeid.Arbeid(arbeid.Tilstand);
    }
}
