using MediaPlayer.Models;

namespace MediaPlayer.Core;

/// <summary>
/// A 3D effect engine on the playback path: what it supports, applying settings and a status text.
/// </summary>
public interface IVideo3DEngine
{
    bool Supports(Video3DCapability capability);

    Video3DResult Apply(ThreeDSettings settings);

    string GetStatus(ThreeDSettings settings);
}
