/*
 * Stores one audio track as a row: a local file path, a display name and a sort position.
 */
using SQLite;

namespace MauiMusikk.Models;

public class MusicTrack
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public string FilePath { get; set; }
    public string FileName { get; set; }
    public int OrderIndex { get; set; } = 0;
}
