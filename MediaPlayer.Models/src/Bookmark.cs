/*
 * Records a labeled playback position within a media source, stamped with the local time when the
 * object is created.
 */
using System;

namespace MediaPlayer.Models;

public sealed class Bookmark
{
    public string MediaSource { get; set; } = string.Empty;
    public TimeSpan Position { get; set; }
    public string Label { get; set; } = string.Empty;
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.Now;
}
