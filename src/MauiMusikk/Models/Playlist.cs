using SQLite;

namespace MauiMusikk.Models;

public class Playlist
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    /// <summary>
    /// SQLite itself does not enforce this length.
    /// </summary>
    [MaxLength(100)]
    public string Name { get; set; }

    [MaxLength(500)]
    public string Description { get; set; }

    /// <summary>
    /// Set in local time when the object is created.
    /// </summary>
    public DateTime DateCreated { get; set; } = DateTime.Now;

    // This property is not stored in the database directly (ignored attribute)
    // It will be populated dynamically when we query playlist tracks
    [Ignore]
    public List<MusicTrack> Tracks { get; set; } = new();
}
