using System.IO;
using System.Text.Json;
using PdfChokipeta.Models;

namespace PdfChokipeta.Settings;

/// <summary>
/// 次に起動したときも使う設定。%LOCALAPPDATA% の下の settings.json に置く。
/// </summary>
public sealed class AppSettings
{
    private static readonly string DefaultPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        AppInfo.DataFolderName,
        "settings.json");

    private string _path = DefaultPath;

    public static AppSettings Current { get; } = Load(DefaultPath);

    /// <summary>プレビューのズーム率。</summary>
    public double PreviewZoom { get; set; } = 0.5;

    public ThumbnailSize ThumbnailSize { get; set; } = ThumbnailSize.Medium;

    public AddMode AddMode { get; set; } = AddMode.AppendToLast;

    /// <summary>A missing or unreadable file gives the defaults.</summary>
    public static AppSettings Load(string path)
    {
        AppSettings? settings = null;
        try
        {
            settings = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(path));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException)
        {
        }

        settings ??= new AppSettings();
        settings._path = path;
        return settings;
    }

    /// <summary>A file that cannot be written is left as it was; the settings are not worth an error.</summary>
    public void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllText(_path, JsonSerializer.Serialize(this));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
        }
    }
}
