/*
 * Row type for the PdfInfo table, holding a PDF's title, file name, source URL, download time, raw
 * bytes and optional annotation JSON.
 */
using SQLite;

namespace MauiMusikk.Models;
public class PdfInfo
{
    /// <summary>
    /// Stays 0 until an insert assigns it.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public string Tittel { get; set; } = string.Empty;
    public string Filnavn { get; set; } = string.Empty;
    public string ServerUrl { get; set; } = string.Empty;

    public DateTime LastNedTid { get; set; }

    public byte[] PdfBlob { get; set; }

    public string? AnnotationJson { get; set; }

    public bool? ErLastetNed { get; set; }
    public string? NoteAdministrasjonNavn { get; set; }
}
