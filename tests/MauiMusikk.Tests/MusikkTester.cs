/*
 * Tests the music side's DatabaseService on the fresh data folder that AppTest points
 * MAUI_APP_DATA at. The first test takes tracks and playlists through add, reorder, update and
 * delete and checks the order reads come back in. The second points both Jamendo URLs at a local
 * Tjener serving two MP3 files and checks what a download stores.
 */
using MauiMusikk.Data;
using MauiMusikk.Models;
using MauiMusikk.Server;

namespace MauiMusikk.Tests;

public class MusikkTester : AppTest
{
    [Fact]
    public async Task SporOgSpillelisterLagresIRekkefolge()
    {
        var db = new DatabaseService();
        // OrderIndex, not insertion order, sets the read order: B (1) is read before A (2).
        var a = new MusicTrack { FileName = "A", FilePath = "a.mp3", OrderIndex = 2 };
        var b = new MusicTrack { FileName = "B", FilePath = "b.mp3", OrderIndex = 1 };
        await db.AddTrackAsync(a);
        await db.AddTrackAsync(b);
        Assert.Equal(["B", "A"], (await db.GetAllTracksAsync()).Select(t => t.FileName));
        (a.OrderIndex, b.OrderIndex) = (0, 3);
        Assert.Equal(2, await db.UpdateTrackOrderAsync([a, b]));
        Assert.Equal(["A", "B"], (await db.GetAllTracksAsync()).Select(t => t.FileName));
        b.FileName = "B2";
        await db.UpdateTrackAsync(b);
        Assert.Equal("B2", (await db.GetTrackAsync(b.Id)).FileName);

        var liste = new Playlist { Name = "Øving", Description = "" };
        await db.AddPlaylistAsync(liste);
        Assert.Equal(1, await db.AddTrackToPlaylistAsync(liste.Id, b.Id));
        Assert.Equal(1, await db.AddTrackToPlaylistAsync(liste.Id, a.Id));
        // Adding B again returns 0, so a track is in a playlist at most once; the playlist keeps
        // the order the tracks were added in.
        Assert.Equal(0, await db.AddTrackToPlaylistAsync(liste.Id, b.Id));
        Assert.Equal(["B2", "A"], (await db.GetTracksFromPlaylistAsync(liste.Id)).Select(t => t.FileName));
        liste.Name = "Konsert";
        await db.UpdatePlaylistAsync(liste);
        Assert.Equal("Konsert", (await db.GetPlaylistAsync(liste.Id)).Name);

        // Deleting a track also removes it from the playlist.
        await db.DeleteTrackAsync(a);
        Assert.Null(await db.GetTrackAsync(a.Id));
        Assert.Equal(["B2"], (await db.GetTracksFromPlaylistAsync(liste.Id)).Select(t => t.FileName));
        await db.DeletePlaylistAsync(liste);
        Assert.Empty(await db.GetAllPlaylistsAsync());
        Assert.Empty(await db.GetTracksFromPlaylistAsync(liste.Id));
    }

    [Fact]
    public async Task DownloadFileAsyncHenterSporFraJamendo()
    {
        var solsang = LagFil("jamendo/Solsang - Kari.mp3", "lyd 1");
        LagFil("jamendo/Vinter_Ola.mp3", "lyd 2");
        using var jamendo = new Tjener(Path.GetDirectoryName(solsang)!, LedigPort());
        // The API and the storage host are the same local server, so the download URL in the
        // search answer points back to it.
        Environment.SetEnvironmentVariable("JAMENDO_API_URL", jamendo.Url);
        Environment.SetEnvironmentVariable("JAMENDO_STORAGE_URL", jamendo.Url);
        var db = new DatabaseService();

        Assert.True(await db.DownloadFileAsync("Solsang", "Kari"));
        Assert.True(await db.DownloadFileAsync("Vinter", "Ola"));
        // No MP3 name holds these words, so nothing is stored and the call returns false.
        Assert.False(await db.DownloadFileAsync("Ukjent", "Ingen"));

        var spor = await db.GetAllTracksAsync();
        Assert.Equal(["Solsang - Kari", "Vinter - Ola"], spor.Select(t => t.FileName));
        // The file is saved in the app data folder under the server's file name, while FileName
        // joins title and artist with " - ".
        Assert.Equal(Path.Combine(Mappe, "data", "Vinter_Ola.mp3"), spor[1].FilePath);
        Assert.Equal("lyd 2", File.ReadAllText(spor[1].FilePath));
    }
}
