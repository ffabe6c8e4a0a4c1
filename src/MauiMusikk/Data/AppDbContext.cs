/*
 * Lazily opens the SQLite file pdfdata.db in the app data directory and offers async read, insert,
 * update and delete operations on the PdfInfo table. Every public method first awaits InitAsync,
 * so callers need no separate setup call. The first call opens the connection and creates the
 * table, and later calls reuse the stored connection.
 */
using MauiMusikk.Models;
using SQLite;
using System.Collections.Generic;
using Microsoft.Maui.Storage;
using System.Linq;
using System.Threading.Tasks;

namespace MauiMusikk.Data
{
    public class AppDbContext
    {
        private SQLiteAsyncConnection _db;

        public async Task InitAsync()
        {
            // Once the connection exists this returns at once, so only the first call creates the
            // table.
            if (_db is not null)
                return;

            var dbPath = Path.Combine(FileSystem.AppDataDirectory, "pdfdata.db");
            _db = new SQLiteAsyncConnection(dbPath);
            await _db.CreateTableAsync<PdfInfo>();
        }

        public async Task<List<PdfInfo>> GetAllAsync()
        {
            await InitAsync();
            return await _db.Table<PdfInfo>().ToListAsync();
        }

        public async Task<int> AddAsync(PdfInfo info)
        {
            await InitAsync();
            // Returns the number of rows inserted; with the AutoIncrement key, the generated Id is
            // written back onto info.
            return await _db.InsertAsync(info);
        }

        public async Task DeleteAsync(PdfInfo info)
        {
            await InitAsync();
            await _db.DeleteAsync(info);
        }

        public async Task<int> UpdateAsync(PdfInfo info)
        {
            await InitAsync();
            return await _db.UpdateAsync(info);
        }
        public async Task<List<string>> GetLagredeFilnavnAsync()
        {
            await InitAsync();
            var allePdfer = await _db.Table<PdfInfo>().ToListAsync();
            // Gives one Filnavn per stored row, duplicates kept; an empty table gives an empty
            // list.
            return allePdfer.Select(p => p.Filnavn).ToList();
        }

        public async Task SlettAlleAsync()
        {
            await InitAsync();
            await _db.DeleteAllAsync<PdfInfo>();
        }
        public async Task<PdfInfo?> GetByIdAsync(int id)
        {
            await InitAsync();
            // Returns null when no row has the given Id.
            return await _db.Table<PdfInfo>().FirstOrDefaultAsync(p => p.Id == id);
        }
    }

}
