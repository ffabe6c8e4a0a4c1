// Stand-in for the music archive server and for Jamendo's API and storage hosts, which can't be reached
// here: one small web server on 127.0.0.1 that serves one folder.
//   GET /api/pdf/list                the folder's PDF names as a JSON array
//   GET /files/Musikk/{name}         that file
//   GET /v3.0/tracks/?search=words   {"results":[{"audiodownload": url}]} for the MP3s whose names hold every word
//   GET /download/track/{name}       that file
// Usage: MauiMusikk.Server FOLDER PORT
using System.Net;
using System.Text.Json;

using var tjener = new MauiMusikk.Server.Tjener(args[0], int.Parse(args[1]));
Console.WriteLine($"Serverer {Path.GetFullPath(args[0])} på {tjener.Url}");
Thread.Sleep(Timeout.Infinite);

namespace MauiMusikk.Server
{
    public sealed class Tjener : IDisposable
    {
        readonly HttpListener _lytter = new();
        readonly string _mappe;

        public Tjener(string mappe, int port)
        {
            _mappe = mappe;
            Url = $"http://127.0.0.1:{port}";
            _lytter.Prefixes.Add(Url + "/");
            _lytter.Start();
            _ = Task.Run(Lytt);
        }

        public string Url { get; }

        public void Dispose() => _lytter.Close();

        async Task Lytt()
        {
            while (_lytter.IsListening)
            {
                HttpListenerContext forespørsel;
                try { forespørsel = await _lytter.GetContextAsync(); }
                catch (Exception) when (!_lytter.IsListening) { return; }
                try { Svar(forespørsel); }
                catch (IOException) { forespørsel.Response.StatusCode = 500; forespørsel.Response.Close(); }
            }
        }

        void Svar(HttpListenerContext forespørsel)
        {
            var sti = Uri.UnescapeDataString(forespørsel.Request.Url.AbsolutePath);
            var svar = sti switch
            {
                "/api/pdf/list" => JsonSerializer.SerializeToUtf8Bytes(Filer("*.pdf")),
                "/v3.0/tracks/" => JsonSerializer.SerializeToUtf8Bytes(new { results = Spor(forespørsel.Request.QueryString["search"] ?? "") }),
                _ => new[] { "/files/Musikk/", "/download/track/" }
                    .Where(sti.StartsWith)
                    .Select(prefiks => Path.Combine(_mappe, Path.GetFileName(sti[prefiks.Length..])))
                    .Where(File.Exists).Select(File.ReadAllBytes).FirstOrDefault(),
            };
            if (svar == null)
                forespørsel.Response.StatusCode = 404;
            else
                forespørsel.Response.OutputStream.Write(svar);
            forespørsel.Response.Close();
        }

        IEnumerable<string> Filer(string mønster) => Directory.GetFiles(_mappe, mønster).Select(Path.GetFileName).Order();

        IEnumerable<object> Spor(string søk) => Filer("*.mp3")
            .Where(fil => søk.Split(' ', StringSplitOptions.RemoveEmptyEntries).All(ord => fil.Contains(ord, StringComparison.OrdinalIgnoreCase)))
            .Select(fil => new { audiodownload = $"{Url}/download/track/{Uri.EscapeDataString(fil)}" });
    }
}
