/*
 * Describes one playable entry, with its source, kind, length, resume point and a display string
 * for its duration.
 */
using System;

namespace MediaPlayer.Models;

public sealed class MediaItem
{
    public string Title { get; set; } = string.Empty;
    public string Source { get; set; } = string.Empty;
    public MediaSourceKind Kind { get; set; }
    public TimeSpan Duration { get; set; }
    public TimeSpan ResumePosition { get; set; }
    public bool IsCurrent { get; set; }
    public DateTimeOffset AddedAt { get; set; } = DateTimeOffset.Now;
    /// <summary>
    /// A zero or negative duration shows placeholder dashes; hh is the hour part within a day, so
    /// 26 hours renders as 02:00:00.
    /// </summary>
    public string DurationText => Duration > TimeSpan.Zero ? Duration.ToString(@"hh\:mm\:ss") : "--:--:--";
}
