/*
 * Holds the player's user preferences as a mutable property bag whose initializers supply the
 * first-run values, covering theme and custom images, volume, cache sizes, playback speed, window
 * geometry, language, subtitle style and recent files. The color palette lives in the nested Skin
 * object, and nothing here range-checks or cross-checks values.
 */
using System.Collections.Generic;
using MediaPlayer.Models;

namespace MediaPlayer.Settings
{
    public sealed class AppSettings
    {
        public ThemeMode Theme { get; set; }
        public bool AlwaysOnTop { get; set; }

        public bool DefaultAlwaysOnTop { get; set; }

        public bool UseCustomBackgroundImage { get; set; }
        public bool UseCustomSkinImage { get; set; }
        public bool UseCustomBrandLogo { get; set; }

        /// <summary>
        /// Kept apart from Skin.AccentColor, which has its own default, so the two accent strings
        /// can differ.
        /// </summary>
        public string AccentColor { get; set; } = "#FF4DA3FF";
        /// <summary>
        /// Created up front so a new instance never starts with a null Skin; assigning a new object
        /// leaves any PropertyChanged handlers attached to the old one.
        /// </summary>
        public ThemeSettings Skin { get; set; } = new();

        public int DefaultVolume { get; set; } = 80;
        public bool AutoLoadSubtitles { get; set; } = true;
        public bool RememberRecentFiles { get; set; } = true;
        public bool StartInDarkTheme { get; set; } = true;
        public string ScreenshotFolder { get; set; } = string.Empty;

        public string CustomBackgroundImagePath { get; set; } = string.Empty;
        public string BackgroundStretchMode { get; set; } = "UniformToFill";
        public double BackgroundImageOpacity { get; set; } = 1.0;
        public string CustomSkinImagePath { get; set; } = string.Empty;
        public string SkinImageTarget { get; set; } = "AppBackground";
        public double SkinImageOpacity { get; set; } = 0.18;
        public string CustomBrandLogoPath { get; set; } = string.Empty;


        public bool HardwareAcceleration { get; set; } = true;
        public int NetworkCacheMs { get; set; } = 1000;
        public int FileCacheMs { get; set; } = 300;
        public double DefaultPlaybackSpeed { get; set; } = 1.0;
        public int LastVolume { get; set; } = 80;
        public bool RememberWindowPosition { get; set; } = true;
        public double WindowLeft { get; set; } = 120;
        public double WindowTop { get; set; } = 80;
        public double WindowWidth { get; set; } = 1280;
        public double WindowHeight { get; set; } = 760;
        public string Language { get; set; } = "en-US";
        public SubtitleStyle DefaultSubtitleStyle { get; set; } = new();
        /// <summary>
        /// Starts empty and is not capped in size here.
        /// </summary>
        public List<string> RecentFiles { get; set; } = new();
    }
}
