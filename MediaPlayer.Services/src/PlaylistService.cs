/*
 * Reads and writes playlists in two formats: an extended M3U line list and an XML track list in
 * the XSPF namespace. Saving writes each item's title and source, but loading keeps only the
 * source strings and rebuilds every item through CreateItem, so saved titles and durations are not
 * read back. Both load paths share that one factory, which decides file versus network kind from
 * the source text.
 */
using System.Xml.Linq;
using MediaPlayer.Core;
using MediaPlayer.Helpers;
using MediaPlayer.Models;
using MediaPlayer.Settings;

namespace MediaPlayer.Services;

public sealed class PlaylistService : IPlaylistService {
    public async Task SaveM3uAsync(IEnumerable<MediaItem> items, string filePath, CancellationToken cancellationToken = default) {
        List<string> lines = ["#EXTM3U"];

        foreach (MediaItem item in items) {
            // The int cast truncates the duration to whole seconds, so 95.9 seconds is written as
            // 95; the title follows the comma unchanged.
            lines.Add($"#EXTINF:{(int)item.Duration.TotalSeconds},{item.Title}");
            lines.Add(item.Source);
        }

        await File.WriteAllLinesAsync(filePath, lines, cancellationToken).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<MediaItem>> LoadM3uAsync(string filePath, CancellationToken cancellationToken = default) {
        string[] lines = await File.ReadAllLinesAsync(filePath, cancellationToken).ConfigureAwait(false);
        List<MediaItem> items = [];

        // Blank lines and every line starting with '#' are skipped, which drops the header and the
        // EXTINF metadata; only source lines become items, in file order.
        foreach (string line in lines.Where(line => !string.IsNullOrWhiteSpace(line) && !line.StartsWith("#", StringComparison.Ordinal))) {
            items.Add(CreateItem(line.Trim()));
        }

        return items;
    }

    public async Task SaveXspfAsync(IEnumerable<MediaItem> items, string filePath, CancellationToken cancellationToken = default) {
        XNamespace ns = "http://xspf.org/ns/0/";
        var document = new XDocument(
            new XElement(ns + "playlist",
                new XAttribute("version", "1"),
                new XElement(ns + "trackList",
                    items.Select(item => new XElement(ns + "track",
                        new XElement(ns + "title", item.Title),
                        new XElement(ns + "location", new Uri(item.Source, UriKind.RelativeOrAbsolute).ToString()))))));

        await File.WriteAllTextAsync(filePath, document.ToString(), cancellationToken).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<MediaItem>> LoadXspfAsync(string filePath, CancellationToken cancellationToken = default) {
        await using FileStream stream = File.OpenRead(filePath);
        XDocument document = await XDocument.LoadAsync(stream, LoadOptions.None, cancellationToken).ConfigureAwait(false);
        XNamespace ns = "http://xspf.org/ns/0/";
        // Only location elements are read, from anywhere in the document, so track titles in the
        // file are ignored and each title is rebuilt by CreateItem.
        return document.Descendants(ns + "location").Select(element => CreateItem(element.Value)).ToList();
    }

    /// <summary>
    /// A network source keeps its full source string as its title; a local one uses the file name
    /// without extension, so C:\Music\song.mp3 gets the title song.
    /// </summary>
    private static MediaItem CreateItem(string source) {
        bool network = MediaFormatHelper.IsNetworkSource(source);
        return new MediaItem {
            Source = source,
            Title = network ? source : Path.GetFileNameWithoutExtension(source),
            Kind = network ? MediaSourceKind.NetworkStream : MediaSourceKind.File
        };
    }
}
