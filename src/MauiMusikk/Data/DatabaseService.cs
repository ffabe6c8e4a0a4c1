/*
 * Keeps the app's music library in a local SQLite file and fetches tracks from the Jamendo service
 * into it. One SQLiteAsyncConnection, opened lazily by InitializeAsync, is shared by every query,
 * and each public data method runs that setup first if it has not yet succeeded, so callers need
 * no separate start-up call. Tracks and playlists are linked through PlaylistTrack rows, which
 * also hold each track's position within a playlist. The download path searches the service, saves
 * the audio bytes under the app data folder, and then inserts a MusicTrack that points at that
 * file.
 */
using SQLite;
using MauiMusikk.Models;
using System.Text.Json;
using System.IO; // Required for Path and File operations

namespace MauiMusikk.Data
{
    public class DatabaseService
    {
        /// <summary>
        /// Set by InitializeAsync and unset until then, which is why every method checks
        /// _isInitialized before using it.
        /// </summary>
        private SQLiteAsyncConnection _database;
        /// <summary>
        /// Set only after all three tables exist, so a failed setup leaves it false and the next
        /// call tries again.
        /// </summary>
        private bool _isInitialized = false;

        public event EventHandler DatabaseInitialized;
        public async Task InitializeAsync()
        {
            if (_isInitialized)
                return;

            try
            {
                var dbPath = Path.Combine(FileSystem.AppDataDirectory, "MauiMusikk.db3");
                _database = new SQLiteAsyncConnection(dbPath);

                // CreateTableAsync creates the table or adds missing columns to an existing one,
                // so running this on every launch keeps stored data.
                await _database.CreateTableAsync<MusicTrack>();
                await _database.CreateTableAsync<Playlist>();
                await _database.CreateTableAsync<PlaylistTrack>();

                _isInitialized = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Database initialization failed: {ex.Message}");
                throw; // Re-throw to allow app to handle it
            }
        }

        /// <summary>
        /// Runs operation up to maxRetries times, waiting 100 ms times the attempt number between
        /// tries. With the default of 3, the first two failures wait 100 ms and then 200 ms, and
        /// the third failure is rethrown to the caller.
        /// </summary>
        public async Task<T> ExecuteWithRetryAsync<T>(Func<Task<T>> operation, int maxRetries = 3)
        {
            for (int attempt = 1; attempt <= maxRetries; attempt++)
            {
                try
                {
                    return await operation();
                }
                catch (Exception ex)
                {
                    if (attempt == maxRetries)
                        throw;
            
                    // The wait comes before the log line, so each attempt's message appears after
                    // its back-off.
                    await Task.Delay(100 * attempt);
                    Console.WriteLine($"Database operation failed (attempt {attempt}): {ex.Message}");
                }
            }
    
            // Reached only when maxRetries is zero or negative, because then the loop body never
            // runs.
            throw new InvalidOperationException("Operation failed after all retries");
        }

        public async Task<int> UpdateTrackAsync(MusicTrack track)
        {
            if (!_isInitialized) await InitializeAsync();
            // The lambda starts a new UpdateAsync task on each attempt. The result is the number
            // of rows changed, which is 0 when no row has track.Id.
            return await ExecuteWithRetryAsync(() => _database.UpdateAsync(track));
        }

        // Music Track Operations
        public async Task<int> UpdateTrackOrderAsync(List<MusicTrack> tracks)
        {
            if (!_isInitialized) await InitializeAsync();

            // Each track is written as its own update, without the retry wrapper. The sum counts
            // how many of the given tracks matched a row, so 4 tracks that all exist give 4.
            var updateCount = 0;
            foreach (var track in tracks)
            {
                updateCount += await _database.UpdateAsync(track);
            }
            return updateCount;
        }

        public async Task<List<MusicTrack>> GetAllTracksAsync()
        {
            if (!_isInitialized)
                await InitializeAsync();

            // Sorted by the track's own OrderIndex. Tracks that were never reordered all keep 0,
            // so their order relative to each other is left to SQLite.
            return await _database.Table<MusicTrack>()
                .OrderBy(t => t.OrderIndex)
                .ToListAsync();
        }

        public async Task<MusicTrack> GetTrackAsync(int id)
        {
            if (!_isInitialized) await InitializeAsync();
            // Yields null when no track has this id.
            return await _database.Table<MusicTrack>().Where(t => t.Id == id).FirstOrDefaultAsync();
        }

        public async Task<int> AddTrackAsync(MusicTrack track)
        {
            if (!_isInitialized) await InitializeAsync();
            // The insert fills in track.Id from the AutoIncrement key.
            return await _database.InsertAsync(track);
        }

        public async Task<int> DeleteTrackAsync(MusicTrack track)
        {
            if (!_isInitialized) await InitializeAsync();
            // Deletes by primary key. PlaylistTrack rows that point at this track stay in place,
            // and the join in GetTracksFromPlaylistAsync skips them.
            return await _database.DeleteAsync(track);
        }

        // Playlist Operations
        public async Task<Playlist> GetPlaylistAsync(int id)
        {
            if (!_isInitialized) await InitializeAsync();
            return await _database.Table<Playlist>().Where(p => p.Id == id).FirstOrDefaultAsync();
        }

        public async Task<List<Playlist>> GetAllPlaylistsAsync()
        {
            if (!_isInitialized)
                await InitializeAsync();

            return await _database.Table<Playlist>().ToListAsync();
        }

        public async Task<int> AddPlaylistAsync(Playlist playlist)
        {
            if (!_isInitialized) await InitializeAsync();
            return await _database.InsertAsync(playlist);
        }

        public async Task<int> UpdatePlaylistAsync(Playlist playlist)
        {
            if (!_isInitialized) await InitializeAsync();
            return await _database.UpdateAsync(playlist);
        }

        public async Task<int> DeletePlaylistAsync(Playlist playlist)
        {
            // Link rows are removed one call at a time before the playlist row. The MusicTrack
            // rows are kept, and the returned count covers only the playlist row.
            if (!_isInitialized) await InitializeAsync();

            // First, remove all tracks from this playlist
            var playlistTracks = await _database.Table<PlaylistTrack>()
                .Where(pt => pt.PlaylistId == playlist.Id)
                .ToListAsync();

            foreach (var pt in playlistTracks)
            {
                await _database.DeleteAsync(pt);
            }

            // Then delete the playlist itself
            return await _database.DeleteAsync(playlist);
        }

        // Playlist Track Operations
        public async Task<int> AddTrackToPlaylistAsync(int playlistId, int trackId)
        {
            if (!_isInitialized) await InitializeAsync();

            // Check if track is already in playlist
            var existing = await _database.Table<PlaylistTrack>()
                .Where(pt => pt.PlaylistId == playlistId && pt.MusicTrackId == trackId)
                .FirstOrDefaultAsync();

            // A pair that is already linked returns 0 and inserts nothing, so this method never
            // adds a track to the same playlist twice.
            if (existing != null)
                return 0; // Track already in playlist

            // Get the highest order index
            var maxOrder = await _database.Table<PlaylistTrack>()
                .Where(pt => pt.PlaylistId == playlistId)
                .OrderByDescending(pt => pt.OrderIndex)
                .FirstOrDefaultAsync();

            // The new position is one past the current highest. An empty playlist gives 0 + 1 = 1,
            // and one whose top OrderIndex is 4 gives 5. Gaps left by removed links are not
            // reused.
            int newOrderIndex = (maxOrder?.OrderIndex ?? 0) + 1;

            var playlistTrack = new PlaylistTrack
            {
                PlaylistId = playlistId,
                MusicTrackId = trackId,
                OrderIndex = newOrderIndex,
                DateAdded = DateTime.Now
            };

            return await _database.InsertAsync(playlistTrack);
        }

        public async Task<List<MusicTrack>> GetTracksFromPlaylistAsync(int playlistId)
        {
            if (!_isInitialized) await InitializeAsync();

            // The table names match the model class names, which sqlite-net uses by default. Order
            // comes from the per-playlist PlaylistTrack.OrderIndex, not from
            // MusicTrack.OrderIndex.
            var query = @"
                   SELECT t.* FROM MusicTrack t
                   INNER JOIN PlaylistTrack pt ON t.Id = pt.MusicTrackId
                   WHERE pt.PlaylistId = ?
                   ORDER BY pt.OrderIndex";

            // The ? placeholder is bound to playlistId as a parameter.
            return await _database.QueryAsync<MusicTrack>(query, playlistId);
        }

        // Download Helper Methods
        public async Task<bool> DownloadFileAsync(string trackName, string artistName)
        {
            // Any failure while searching, parsing or downloading, including a non-success HTTP
            // status, ends in false instead of an exception.
            try
            {
                // Create search query for Jamendo API
                string searchQuery = $"{trackName} {artistName}".Trim();
                // Spaces and reserved characters are percent-encoded so the text fits in the query
                // string.
                string encodedQuery = Uri.EscapeDataString(searchQuery);

                // Jamendo API endpoint with your client ID
                string apiUrl = $"{Environment.GetEnvironmentVariable("JAMENDO_API_URL") ?? "https://api.jamendo.com"}/v3.0/tracks/?client_id=YOUR_JAMENDO_CLIENT_ID&format=jsonpretty&limit=5&search={encodedQuery}&audioformat=mp31";

                using (var httpClient = new HttpClient())
                {
                    // Get search results from Jamendo API
                    string jsonResponse = await httpClient.GetStringAsync(apiUrl);

                    // Parse JSON response
                    var jsonDoc = JsonDocument.Parse(jsonResponse);
                    var root = jsonDoc.RootElement;

                    // Check if we have results
                    if (root.TryGetProperty("results", out var results) && results.GetArrayLength() > 0)
                    {
                        // Get the first track that has audio download URL
                        foreach (var track in results.EnumerateArray())
                        {
                            // Results are checked in API order. The first entry with a non-empty
                            // audiodownload is used, and its download result is returned even if
                            // it is false, without trying later entries.
                            if (track.TryGetProperty("audiodownload", out var audioDownload) &&
                                !string.IsNullOrEmpty(audioDownload.GetString()))
                            {
                                string audioUrl = audioDownload.GetString();

                                // Download and add the track
                                return await DownloadFromUrlAsync(audioUrl, trackName, artistName);
                            }
                        }
                    }

                    // Fallback: Try legacy CDN URL
                    string fileName = $"{Uri.EscapeDataString(trackName)}_{Uri.EscapeDataString(artistName)}.mp3";
                    // Reached when there are no results or none has a download link. The file name
                    // is built the same way DownloadFromUrlAsync builds the local name.
                    string fallbackUrl = $"{Environment.GetEnvironmentVariable("JAMENDO_STORAGE_URL") ?? "https://prod-1.storage.jamendo.com"}/download/track/{fileName}";

                    return await DownloadFromUrlAsync(fallbackUrl, trackName, artistName);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Download failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// The database row is added only after the file has been written, so a failed download or
        /// write adds no track.
        /// </summary>
        private async Task<bool> DownloadFromUrlAsync(string audioUrl, string trackName, string artistName)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // Set reasonable timeout
                    httpClient.Timeout = TimeSpan.FromSeconds(30);

                    // Download audio file
                    byte[] audioBytes = await httpClient.GetByteArrayAsync(audioUrl);

                    // Save to local storage
                    string fileName = $"{Uri.EscapeDataString(trackName)}_{Uri.EscapeDataString(artistName)}.mp3";
                    // The same track and artist always map to the same file name, so a repeat
                    // download replaces the earlier file and inserts a second row.
                    string filePath = Path.Combine(FileSystem.AppDataDirectory, fileName);
                    await File.WriteAllBytesAsync(filePath, audioBytes);

                    // Create track with local file path
                    var track = new MusicTrack
                    {
                        FileName = $"{trackName} - {artistName}", // Simple title format
                        FilePath = filePath // Local file path
                    };

                    // Save to database
                    await AddTrackAsync(track);

                    Console.WriteLine($"Successfully downloaded: {track.FileName} from {audioUrl}");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Download from URL failed: {ex.Message}");
                return false;
            }
        }
    }
}
