/*
 * Implements IPdfService by forwarding each call to a private AppDbContext, which opens the
 * database on first use.
 */
using MauiMusikk.Data;
using MauiMusikk.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MauiMusikk.Services;

public interface IPdfService
{
    Task<List<PdfInfo>> GetAllAsync();
    Task AddAsync(PdfInfo pdf);
    Task DeleteAsync(PdfInfo pdf);
    Task UpdateAnnotationsAsync(PdfInfo pdf, string annotationJson);
    Task<PdfInfo?> GetByIdAsync(int id);
}

// IPdfService over the PDF store (AppDbContext, pdfdata.db)
public class PdfService : IPdfService
{
    private readonly AppDbContext _db = new();

    public Task<List<PdfInfo>> GetAllAsync() => _db.GetAllAsync();

    public Task AddAsync(PdfInfo pdf) => _db.AddAsync(pdf);

    public Task DeleteAsync(PdfInfo pdf) => _db.DeleteAsync(pdf);

    /// <summary>
    /// Sets AnnotationJson on the caller's object before saving, so that instance changes even if
    /// the update fails. UpdateAsync matches the row by primary key, so pdf must already be stored.
    /// </summary>
    public Task UpdateAnnotationsAsync(PdfInfo pdf, string annotationJson)
    {
        pdf.AnnotationJson = annotationJson;
        // The returned Task<int> is passed back as a plain Task, so the row count is dropped.
        return _db.UpdateAsync(pdf);
    }

    public Task<PdfInfo?> GetByIdAsync(int id) => _db.GetByIdAsync(id);
}
