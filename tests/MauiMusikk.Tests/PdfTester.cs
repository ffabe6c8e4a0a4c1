/*
 * Tests the PDF side: most tests drive the app through the console host with Kjor and read the
 * printed pages, and one calls the storage classes directly on the same per-test data folder. A
 * local Tjener stands in for the music archive wherever MUSIKKARKIV_URL is set to it. Since output
 * from command i is printed under page i−1, an alert raised by a command shows at the end of the
 * page before it.
 */
using MauiMusikk.Data;
using MauiMusikk.Models;
using MauiMusikk.Server;
using MauiMusikk.Services;

namespace MauiMusikk.Tests;

public class PdfTester : AppTest
{
    [Fact]
    public void AppenViserHverFaneMedSineKontroller()
    {
        // No server listens on a freed port, so the download tab's list request fails, and its
        // alert, raised by "tab 2", ends page 2.
        Environment.SetEnvironmentVariable("MUSIKKARKIV_URL", $"http://127.0.0.1:{LedigPort()}");

        var sider = Kjor("tab 4", "tab 3", "tab 2");

        Assert.Equal("PDF Liste (med søk, sortering og filter)\nsearchEntry: \"\"\n(📁 Kun nedlastede)\n(🔄 Vis alle)\n(🔤 Sorter A–Å)\n", sider[0]);
        Assert.StartsWith("SideOppsett\nLabel 1\nLabel 2\nTittel 1\nTittel 2\nTittel 3\nTittel 4\nTittel 1", sider[1]);
        Assert.StartsWith("Registrer PDF\ntittelEntry: \"\"\nIngen fil valgt\n(Velg fil)\nurlEntry: \"\"\n(Last ned og lagre)\n! Feil: Kunne ikke hente liste", sider[2]);
        Assert.Equal("Last ned PDF fra server 2\nsearchEntry: \"\"\n", sider[3]);
    }

    [Fact]
    public async Task RegistrerLagrerValgtPdfOgSierFraNaarIngenErValgt()
    {
        var bach = LagFil("Bach Suite.pdf", "%PDF-1.4 bach");
        var mozart = LagFil("Mozart Rondo.pdf", "%PDF-1.4 mozart");

        // The empty line and the two paths answer the file picker and are not commands, so page 7
        // is the one after the third "Velg fil".
        var sider = Kjor("tab 3", "tap Last ned og lagre", "tap Velg fil", "", "tap Last ned og lagre",
            "tap Velg fil", bach, "tap Last ned og lagre", "tap Velg fil", mozart, "tap Last ned og lagre", "tab 1");

        Assert.EndsWith("! Feil: Ingen PDF valgt [OK]\n", sider[1]);
        Assert.EndsWith("> Velg en PDF-fil\n", sider[2]);
        // A cancelled pick leaves no file chosen, so saving gives the same error as saving before
        // any pick.
        Assert.EndsWith("! Feil: Ingen PDF valgt [OK]\n", sider[3]);
        // Picking a file fills the title with its name without ".pdf"; the second pick replaces
        // the first.
        Assert.StartsWith("Registrer PDF\ntittelEntry: \"Mozart Rondo\"\nMozart Rondo.pdf", sider[7]);
        Assert.EndsWith("! OK: PDF lagret i database med Blob [OK]\n", sider[7]);
        Assert.Equal("Bach Suite, Mozart Rondo", Rader(sider[9]));
        var lagret = await new AppDbContext().GetAllAsync();
        Assert.Equal(["Bach Suite.pdf", "Mozart Rondo.pdf"], lagret.Select(p => p.Filnavn));
        Assert.Equal(File.ReadAllBytes(mozart), lagret[1].PdfBlob);
        // Each saved row holds the whole file as its blob and a server URL ending in the escaped
        // file name.
        Assert.Equal("https://noter.example/files/Musikk/Mozart%20Rondo.pdf", lagret[1].ServerUrl);
    }

    [Fact]
    public async Task LageretsKallVirkerPaaEkteRader()
    {
        var db = new AppDbContext();
        var service = new PdfService();
        var sqlite = new SqliteService();
        await service.AddAsync(new PdfInfo { Tittel = "A", Filnavn = "a.pdf" });
        await db.AddAsync(new PdfInfo { Tittel = "B", Filnavn = "b.pdf" });
        // Rows added through PdfService and through AppDbContext land in one store that all three
        // classes read.
        Assert.Equal(["a.pdf", "b.pdf"], await db.GetLagredeFilnavnAsync());

        var a = (await service.GetAllAsync())[0];
        await service.UpdateAnnotationsAsync(a, "[{\"type\":\"ink\"}]");
        Assert.Equal("[{\"type\":\"ink\"}]", (await sqlite.GetByIdAsync(a.Id))!.AnnotationJson);
        await service.DeleteAsync(a);
        Assert.Null(await service.GetByIdAsync(a.Id));
        Assert.Equal(["b.pdf"], await db.GetLagredeFilnavnAsync());

        // SlettAlleAsync and ClearAsync each empty the store, as seen through another class.
        await db.SlettAlleAsync();
        Assert.Empty(await service.GetAllAsync());
        await sqlite.AddAsync(new PdfInfo { Tittel = "C" });
        await sqlite.ClearAsync();
        Assert.Empty(await sqlite.GetAllAsync());
    }

    [Fact]
    public async Task ListenSokerFiltrererSortererSletterOgAapnerVisningen()
    {
        var db = new AppDbContext();
        await db.AddAsync(new PdfInfo { Tittel = "Mozart Rondo", PdfBlob = [1, 2, 3] });
        await db.AddAsync(new PdfInfo { Tittel = "Grieg Vår" });
        await db.AddAsync(new PdfInfo { Tittel = "Bach Suite", PdfBlob = [4, 5] });

        // "Nei" and "ja" answer the delete question and are not commands; "ja" counts as yes
        // because the host matches the accept text without regard to case.
        var sider = Kjor("type searchEntry ACH", "type searchEntry", "tap Kun nedlastede", "tap Vis alle", "tap Sorter",
            "tap 0 Slett", "Nei", "tap 0 Slett", "ja", "select 1", "back", "select 1");

        Assert.Equal("Mozart Rondo, Grieg Vår, Bach Suite", Rader(sider[0]));
        // The search matches any part of the title without regard to case: "ACH" finds Bach Suite.
        Assert.Equal("Bach Suite", Rader(sider[1]));
        Assert.Equal("Mozart Rondo, Grieg Vår, Bach Suite", Rader(sider[2]));
        // "Kun nedlastede" keeps only rows with a blob, dropping Grieg Vår.
        Assert.Equal("Mozart Rondo, Bach Suite", Rader(sider[3]));
        Assert.Equal("Mozart Rondo, Grieg Vår, Bach Suite", Rader(sider[4]));
        // Sorting puts Bach Suite at row 0, so "tap 0 Slett" asks about it; after "Nei", page 6 is
        // unchanged.
        Assert.Equal("Bach Suite, Grieg Vår, Mozart Rondo", Rader(sider[5]));
        Assert.EndsWith("? Bekreft sletting: Vil du slette 'Bach Suite'? [Ja/Nei]\n", sider[5]);
        Assert.Equal("Bach Suite, Grieg Vår, Mozart Rondo", Rader(sider[6]));
        Assert.Equal("Grieg Vår, Mozart Rondo", Rader(sider[7]));
        // Sorting changes only the page: the database still gives Mozart Rondo before Grieg Vår.
        Assert.Equal(["Mozart Rondo", "Grieg Vår"], (await db.GetAllAsync()).Select(p => p.Tittel));
        // Row 1 of the sorted list is Mozart Rondo, and the viewer gets its 3-byte blob.
        Assert.Contains("pdfViewer: 3 bytes", sider[8]);
        // Back on the list, the rows are in stored order again.
        Assert.Equal("Mozart Rondo, Grieg Vår", Rader(sider[9]));
        Assert.StartsWith("PDF Liste", sider[10]);
    }

    [Fact]
    public async Task VisningenLagrerNoteOgNotaterIEttBesok()
    {
        var db = new AppDbContext();
        var pdf = new PdfInfo { Tittel = "Bach Suite", PdfBlob = new byte[321], NoteAdministrasjonNavn = "Gammel note" };
        await db.AddAsync(pdf);
        await new PdfService().UpdateAnnotationsAsync(pdf, "[{\"type\":\"ink\"}]");

        var sider = Kjor("select 0", "type noteEditor Ny note", "tap Lagre noteadm", "tap Lagre notater", "back", "select 0");

        Assert.Contains("noteEditor: \"Gammel note\"\npdfViewer: 321 bytes", sider[1]);
        Assert.Contains("noteEditor: \"Ny note\"\npdfViewer: 321 bytes", sider[6]);
        var lagret = (await db.GetByIdAsync(pdf.Id))!;
        Assert.Equal("Ny note", lagret.NoteAdministrasjonNavn);
        // The viewer imported the stored annotation JSON, and saving the annotations after the
        // note leaves both values in the row.
        Assert.Equal("[{\"type\":\"ink\"}]", lagret.AnnotationJson);
    }

    [Fact]
    public async Task LastNedListerFiltrererOgLagrerFraArkivet()
    {
        var mozart = LagFil("arkiv/Mozart Rondo.pdf", "%PDF-1.4 mozart");
        LagFil("arkiv/Bach Suite.pdf", "%PDF-1.4 bach");
        // Borte.pdf links to a missing file: the server lists its name but answers 404 when it is
        // downloaded.
        File.CreateSymbolicLink(Path.Combine(Mappe, "arkiv/Borte.pdf"), Path.Combine(Mappe, "finnes-ikke.pdf"));
        using var arkiv = new Tjener(Path.GetDirectoryName(mozart)!, LedigPort());
        Environment.SetEnvironmentVariable("MUSIKKARKIV_URL", arkiv.Url);

        var sider = Kjor("tab 2", "type searchEntry moz", "tap 0 Last ned", "type searchEntry", "tap 1 Last ned", "tab 1", "select 0");

        // Rows show the names without ".pdf", in the server's sorted order.
        Assert.Equal("Bach Suite, Borte, Mozart Rondo", Rader(sider[1]));
        Assert.Equal("Mozart Rondo", Rader(sider[2]));
        Assert.EndsWith("! Lagret: Mozart Rondo.pdf er lastet ned og lagret [OK]\n", sider[2]);
        // Once the search is cleared, row 1 is Borte, so its download fails.
        Assert.Contains("! Feil: Feil ved nedlasting", sider[4]);
        Assert.Equal("Mozart Rondo", Rader(sider[6]));
        Assert.Contains("pdfViewer: 15 bytes", sider[7]);
        // The failed download stores nothing, so only Mozart Rondo's row exists, with the
        // archive's URL, the file's bytes and a download time within the last minute.
        var lagret = Assert.Single(await new AppDbContext().GetAllAsync());
        Assert.Equal($"{arkiv.Url}/files/Musikk/Mozart%20Rondo.pdf", lagret.ServerUrl);
        Assert.Equal(File.ReadAllBytes(mozart), lagret.PdfBlob);
        Assert.InRange(lagret.LastNedTid, DateTime.Now.AddMinutes(-1), DateTime.Now);
    }
}
