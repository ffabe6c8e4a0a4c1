/*
 * Opens the same pdfdata.db file as AppDbContext through its own connection, lazily on first use,
 * and offers similar PdfInfo operations without returning row counts. Every method awaits
 * InitAsync first.
 */
using SQLite;
using MauiMusikk.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MauiMusikk.Data;

public class SqliteService
{
    private SQLiteAsyncConnection _db;
    /// <summary>
    /// Recomputed on each read, but read only once, because InitAsync returns early after the
    /// connection exists.
    /// </summary>
    private static string DbPath => Path.Combine(FileSystem.AppDataDirectory, "pdfdata.db");

    public async Task InitAsync()
    {
        if (_db is not null)
            return;

        _db = new SQLiteAsyncConnection(DbPath);
        await _db.CreateTableAsync<PdfInfo>();
    }

    public async Task<List<PdfInfo>> GetAllAsync()
    {
        await InitAsync();
        return await _db.Table<PdfInfo>().ToListAsync();
    }

    public async Task AddAsync(PdfInfo pdf)
    {
        await InitAsync();
        await _db.InsertAsync(pdf);
    }

    public async Task UpdateAsync(PdfInfo pdf)
    {
        await InitAsync();
        await _db.UpdateAsync(pdf);
    }

    public async Task ClearAsync()
    {
        await InitAsync();
        await _db.DeleteAllAsync<PdfInfo>();
    }

    public async Task<PdfInfo?> GetByIdAsync(int id)
    {
        await InitAsync();
        // Looks up by primary key and gives null when no row matches.
        return await _db.FindAsync<PdfInfo>(id);
    }
}
