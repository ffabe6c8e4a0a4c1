/*
 * Links one MusicTrack to one Playlist by id, with its position and the time it was added. The two
 * [Ignore] references are not stored as columns.
 */
using SQLite;

namespace MauiMusikk.Models;

public class PlaylistTrack
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public int PlaylistId { get; set; }
    public int MusicTrackId { get; set; }

    public int OrderIndex { get; set; } = 0;
    public DateTime DateAdded { get; set; } = DateTime.Now;

    // Navigation properties (not stored in database)
    [Ignore]
    public Playlist Playlist { get; set; }

    [Ignore]
    public MusicTrack MusicTrack { get; set; }
}
