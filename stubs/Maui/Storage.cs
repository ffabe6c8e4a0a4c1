// Stand-in for MAUI Storage (FileSystem, FilePicker): the app data folder is a folder under the user's
// local data folder, or the one named by MAUI_APP_DATA; the file picker prints its title and reads the
// file's path from standard input (an empty line cancels).
namespace Microsoft.Maui.Storage;

public static class FileSystem
{
    public static string AppDataDirectory => Directory.CreateDirectory(Environment.GetEnvironmentVariable("MAUI_APP_DATA")
        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MauiMusikk")).FullName;
}

public class FilePicker
{
    public static FilePicker Default { get; } = new();

    public Task<FileResult> PickAsync(PickOptions options = null)
    {
        Console.WriteLine($"> {options?.PickerTitle}");
        var sti = Console.ReadLine()?.Trim();
        return Task.FromResult(string.IsNullOrEmpty(sti) ? null : new FileResult(sti));
    }
}

public class PickOptions
{
    public string PickerTitle { get; set; }
    public FilePickerFileType FileTypes { get; set; }
}

public class FilePickerFileType
{
    public static FilePickerFileType Pdf { get; } = new();
}

public class FileResult(string fullPath)
{
    public string FileName => Path.GetFileName(fullPath);
    public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(fullPath));
}
