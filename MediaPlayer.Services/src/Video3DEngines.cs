/*
 * Two implementations of the 3D video engine contract decide whether a ThreeDSettings request can
 * be honoured and return a result carrying a status message. The LibVLC engine forwards the
 * requested mode to the playback service, but for stereo-packed or simulated-depth requests it
 * switches the 3D filter off and reports why. GetStatus supplies the message text for both paths.
 * The shader engine supports no capability and never applies anything.
 */
using Microsoft.Extensions.Logging;
using MediaPlayer.Core;
using MediaPlayer.Models;

namespace MediaPlayer.Services;

/// <summary>
/// Reports RedCyanAnaglyph as the only supported capability.
/// </summary>
public sealed class LibVlcVideo3DEngine : IVideo3DEngine {
    private readonly IPlaybackService _playback;
    private readonly ILogger<LibVlcVideo3DEngine> _logger;

    public LibVlcVideo3DEngine(IPlaybackService playback, ILogger<LibVlcVideo3DEngine> logger) {
        _playback = playback;
        _logger = logger;
    }

    public bool Supports(Video3DCapability capability) {
        return capability == Video3DCapability.RedCyanAnaglyph;
    }

    public Video3DResult Apply(ThreeDSettings settings) {
        // Simulated depth, or a side-by-side or top-bottom mode, cannot be rendered by this
        // backend; the filter is set to Off first so whatever mode was active before is switched
        // off while failure is reported.
        bool unavailable = settings.Simulated3D || settings.Mode is ThreeDMode.SideBySide or ThreeDMode.TopBottom;
        if (unavailable) {
            try {
                _playback.SetThreeDMode(ThreeDMode.Off);
            } catch (Exception ex) {
                // A failure to clear the filter is only logged at debug level; the unsupported
                // result is still returned.
                _logger.LogDebug(ex, "Could not clear LibVLC 3D filter before reporting unsupported mode");
            }

            return new Video3DResult {
                Applied = false,
                Message = GetStatus(settings)
            };
        }

        try {
            _playback.SetThreeDMode(settings.Mode);
        } catch (Exception ex) {
            _logger.LogWarning(ex, "Could not apply 3D mode {Mode}", settings.Mode);
            return new Video3DResult { Applied = false, Message = "Unable to apply 3D mode safely." };
        }

        return new Video3DResult {
            Applied = settings.Mode is ThreeDMode.Off or ThreeDMode.AnaglyphRedCyan,
            RequiresRestart = settings.Mode == ThreeDMode.AnaglyphRedCyan,
            Message = GetStatus(settings)
        };
    }

    public string GetStatus(ThreeDSettings settings) {
        if (settings.Mode == ThreeDMode.AnaglyphRedCyan) {
            return "Red/Cyan Anaglyph is applied with LibVLC video filters. The media may restart to rebuild the filter graph.";
        }

        if (settings.Mode == ThreeDMode.Off) {
            return "3D mode is off.";
        }

        // The checks run in order, so Off or anaglyph mode wins over the input type, and a
        // side-by-side input with another mode reports SBS before simulated depth is considered.
        if (settings.InputType == ThreeDInputType.SideBySide || settings.Mode == ThreeDMode.SideBySide) {
            return "SBS 3D requires the shader 3D engine. Current LibVLC/WPF backend cannot combine stereo frames live.";
        }

        if (settings.InputType == ThreeDInputType.TopBottom || settings.Mode == ThreeDMode.TopBottom) {
            return "Top-Bottom 3D requires the shader 3D engine. Current LibVLC/WPF backend cannot combine stereo frames live.";
        }

        if (settings.Simulated3D) {
            return "Simulated 2D-to-3D depth requires the shader 3D engine. Current WPF video surface cannot offset color channels live.";
        }

        return "This 3D mode is experimental in the current LibVLC/WPF backend.";
    }
}

public sealed class ShaderVideo3DEngine : IVideo3DEngine {
    /// <summary>
    /// Returns false for every capability; Apply and GetStatus ignore the settings and return fixed
    /// messages.
    /// </summary>
    public bool Supports(Video3DCapability capability) {
        return false;
    }

    public Video3DResult Apply(ThreeDSettings settings) {
        return new Video3DResult {
            Applied = false,
            Message = "Shader 3D engine is not implemented yet. TODO: add DirectX/MPV shader pipeline for stereo composition and 2D-to-3D depth."
        };
    }

    public string GetStatus(ThreeDSettings settings) {
        return "Shader 3D engine is not implemented yet. TODO: add DirectX/MPV shader pipeline.";
    }
}
