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
