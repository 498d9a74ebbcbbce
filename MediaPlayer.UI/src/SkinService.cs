/*
 * Turns a named skin or a ThemeSettings object into WPF application-wide resources. CreatePreset
 * maps a name to a ThemeSettings of #AARRGGBB strings. ApplyPreset stores that preset in
 * AppSettings along with a matching accent and light or dark mode. Apply then writes each colour
 * into Application.Current.Resources as both a Color and a SolidColorBrush, plus three composite
 * brushes. Before writing, Apply tests text contrast against three backgrounds using the
 * relative-luminance formula and rewrites the text colours in place when the test fails. Colour
 * strings that cannot be parsed become transparent instead of throwing.
 */
using System;
using System.Windows;
using System.Windows.Media;
using MediaPlayer.Settings;

namespace MediaPlayer.UI;

public static class SkinService
{
    /// <summary>
    /// Names offered for selection. "Reach Neon" and "Custom" have no arm in CreatePreset, so they,
    /// like any unknown name, produce a default ThemeSettings.
    /// </summary>
    public static readonly string[] PresetNames =
    {
        "Reach Neon",
        "Power Dark",
        "Blue Cinema",
        "Purple Studio",
        "Black Gold",
        "Light Simple",
        "Default Splash Skin",
        "Neon Studio Skin",
        "Cinema Poster Skin",
        "Custom Photo Skin",
        "Custom"
    };

    public static ThemeSettings CreatePreset(string name)
    {
        // Each arm builds a fresh object, so callers may mutate the result (Apply does) without
        // affecting later calls. Several panel colours use an alpha below FF for translucency.
        // "Default Splash Skin" and the discard arm both return ThemeSettings defaults, and name
        // matching is case-sensitive.
        return name switch
        {
            "Power Dark" => new ThemeSettings
            {
                PresetName = "Power Dark",
                AppBackgroundColor = "#FF05070D",
                PlayerBackgroundColor = "#FF030406",
                PanelColor = "#F0101624",
                ContentBoxColor = "#FF171D2B",
                ButtonColor = "#FF202938",
                ButtonHoverColor = "#FF344155",
                ButtonSelectedColor = "#FFDC2626",
                AccentColor = "#FFF97316",
                TextColor = "#FFF8FAFC",
                SecondaryTextColor = "#FFCBD5E1",
                BorderColor = "#FF3F4A5E",
                SliderColor = "#FFF97316",
                MenuColor = "#FF111827"
            },
            "Blue Cinema" => new ThemeSettings
            {
                PresetName = "Blue Cinema",
                AppBackgroundColor = "#FF06111F",
                PlayerBackgroundColor = "#FF020817",
                PanelColor = "#F00B1A2D",
                ContentBoxColor = "#FF10243A",
                ButtonColor = "#FF12345A",
                ButtonHoverColor = "#FF1E4F80",
                ButtonSelectedColor = "#FF0EA5E9",
                AccentColor = "#FF38BDF8",
                TextColor = "#FFF1F7FF",
                SecondaryTextColor = "#FFB6CCE3",
                BorderColor = "#FF2C527A",
                SliderColor = "#FF38BDF8",
                MenuColor = "#FF0A1728"
            },
            "Purple Studio" => new ThemeSettings
            {
                PresetName = "Purple Studio",
                AppBackgroundColor = "#FF10081A",
                PlayerBackgroundColor = "#FF07030E",
                PanelColor = "#F01B102A",
                ContentBoxColor = "#FF25173A",
                ButtonColor = "#FF342154",
                ButtonHoverColor = "#FF4A2C73",
                ButtonSelectedColor = "#FF7C3AED",
                AccentColor = "#FFF472B6",
                TextColor = "#FFFFF7FF",
                SecondaryTextColor = "#FFD8B4FE",
                BorderColor = "#FF5B3B77",
                SliderColor = "#FFF472B6",
                MenuColor = "#FF180B24"
            },
            "Black Gold" => new ThemeSettings
            {
                PresetName = "Black Gold",
                AppBackgroundColor = "#FF060606",
                PlayerBackgroundColor = "#FF000000",
                PanelColor = "#F013120D",
                ContentBoxColor = "#FF1E1A10",
                ButtonColor = "#FF2A2414",
                ButtonHoverColor = "#FF4A3B19",
                ButtonSelectedColor = "#FFD97706",
                AccentColor = "#FFFACC15",
                TextColor = "#FFFFFBEB",
                SecondaryTextColor = "#FFE9D8A6",
                BorderColor = "#FF6B5522",
                SliderColor = "#FFFACC15",
                MenuColor = "#FF12100A"
            },
            "Light Simple" => new ThemeSettings
            {
                PresetName = "Light Simple",
                AppBackgroundColor = "#FFF4F7FA",
                PlayerBackgroundColor = "#FFE7ECF3",
                PanelColor = "#FFFFFFFF",
                ContentBoxColor = "#FFEAF0F7",
                ButtonColor = "#FFDCE6F2",
                ButtonHoverColor = "#FFC9D8EA",
                ButtonSelectedColor = "#FF2563EB",
                AccentColor = "#FF2563EB",
                TextColor = "#FF141920",
                SecondaryTextColor = "#FF586373",
                BorderColor = "#FFC6D1DE",
                SliderColor = "#FF2563EB",
                MenuColor = "#FFFFFFFF"
            },
            "Default Splash Skin" => new ThemeSettings(),
            "Neon Studio Skin" => new ThemeSettings
            {
                PresetName = "Neon Studio Skin",
                AppBackgroundColor = "#FF060817",
                PlayerBackgroundColor = "#FF030712",
                PanelColor = "#E911172A",
                ContentBoxColor = "#FF101A30",
                ButtonColor = "#FF18284D",
                ButtonHoverColor = "#FF223A6A",
                ButtonSelectedColor = "#FF7C3AED",
                AccentColor = "#FF22D3EE",
                TextColor = "#FFF8FAFC",
                SecondaryTextColor = "#FFCBD5E1",
                BorderColor = "#FF334066",
                SliderColor = "#FF22D3EE",
                MenuColor = "#FF111827"
            },
            "Cinema Poster Skin" => new ThemeSettings
            {
                PresetName = "Cinema Poster Skin",
                AppBackgroundColor = "#FF070707",
                PlayerBackgroundColor = "#FF000000",
                PanelColor = "#E9141418",
                ContentBoxColor = "#FF1E1E24",
                ButtonColor = "#FF2C2430",
                ButtonHoverColor = "#FF463047",
                ButtonSelectedColor = "#FFD97706",
                AccentColor = "#FFF59E0B",
                TextColor = "#FFFFFBEB",
                SecondaryTextColor = "#FFE5D3A3",
                BorderColor = "#FF5C4D2A",
                SliderColor = "#FFF59E0B",
                MenuColor = "#FF111111"
            },
            "Custom Photo Skin" => new ThemeSettings
            {
                PresetName = "Custom Photo Skin",
                AppBackgroundColor = "#FF070A18",
                PlayerBackgroundColor = "#FF050712",
                PanelColor = "#D9141B33",
                ContentBoxColor = "#FF141B33",
                ButtonColor = "#FF1B2A55",
                ButtonHoverColor = "#FF31466C",
                ButtonSelectedColor = "#FF2563EB",
                AccentColor = "#FF22D3EE",
                TextColor = "#FFF4F7FF",
                SecondaryTextColor = "#FFAAB6D8",
                BorderColor = "#FF334066",
                SliderColor = "#FF22D3EE",
                MenuColor = "#FF111827"
            },
            _ => new ThemeSettings()
        };
    }

    public static void Apply(ThemeSettings skin)
    {
        // A null skin is replaced by defaults so nothing below dereferences null; the replacement
        // is local and is not handed back to the caller.
        skin ??= new ThemeSettings();
        // Must run before any SetColor, because it may rewrite TextColor and SecondaryTextColor on
        // the caller's object and the resources below must carry those corrected values.
        EnsureReadable(skin);
        // Requires a running WPF Application, since Application.Current is used without a null
        // check.
        var resources = Application.Current.Resources;
        // Some settings are published under two keys (WindowColor and AppBackgroundColor,
        // SurfaceColor and PanelColor, SurfaceAltColor and ContentBoxColor, MutedTextColor and
        // SecondaryTextColor), so styles using either name follow the skin.
        SetColor(resources, "WindowColor", skin.AppBackgroundColor);
        SetColor(resources, "AppBackgroundColor", skin.AppBackgroundColor);
        SetColor(resources, "PlayerBackgroundColor", skin.PlayerBackgroundColor);
        SetColor(resources, "SurfaceColor", skin.PanelColor);
        SetColor(resources, "PanelColor", skin.PanelColor);
        SetColor(resources, "SurfaceAltColor", skin.ContentBoxColor);
        SetColor(resources, "ContentBoxColor", skin.ContentBoxColor);
        SetColor(resources, "ButtonColor", skin.ButtonColor);
        SetColor(resources, "ButtonHoverColor", skin.ButtonHoverColor);
        SetColor(resources, "ButtonSelectedColor", skin.ButtonSelectedColor);
        SetColor(resources, "AccentColor", skin.AccentColor);
        SetColor(resources, "TextColor", skin.TextColor);
        SetColor(resources, "MutedTextColor", skin.SecondaryTextColor);
        SetColor(resources, "SecondaryTextColor", skin.SecondaryTextColor);
        SetColor(resources, "BorderColor", skin.BorderColor);
        SetColor(resources, "SliderColor", skin.SliderColor);
        SetColor(resources, "MenuColor", skin.MenuColor);
        // The composite brushes are rebuilt on every call: the premium button runs diagonally from
        // ButtonColor to ContentBoxColor, and the active one from AccentColor to
        // ButtonSelectedColor.
        resources["PremiumButtonBrush"] = CreateGradient(skin.ButtonColor, skin.ContentBoxColor);
        resources["PremiumActiveButtonBrush"] = CreateGradient(skin.AccentColor, skin.ButtonSelectedColor);
        resources["PremiumPanelBrush"] = new SolidColorBrush(ToColor(skin.PanelColor));
    }

    public static void ApplyPreset(AppSettings settings, string presetName)
    {
        // The preset replaces the whole Skin object, discarding any earlier custom edits to it.
        settings.Skin = CreatePreset(presetName);
        // Copied before Apply runs; Apply never alters the accent, so the two values stay equal.
        settings.AccentColor = settings.Skin.AccentColor;
        // Only "Light Simple" maps to Light mode; every other name, unknown ones included, gives
        // Dark.
        settings.Theme = presetName == "Light Simple" ? Models.ThemeMode.Light : Models.ThemeMode.Dark;
        Apply(settings.Skin);
    }

    public static void Reset(AppSettings settings)
    {
        // "Reach Neon" has no CreatePreset arm, so this resets to ThemeSettings defaults in Dark
        // mode.
        ApplyPreset(settings, "Reach Neon");
    }

    public static bool HasReadableContrast(ThemeSettings skin)
    {
        // All three pairs must reach a ratio of 3.5. Alpha is ignored, so a translucent panel is
        // judged by its RGB channels alone. For example, #FFF8FAFC text on a #FF05070D background
        // gives a ratio of about 19.
        return Contrast(ToColor(skin.TextColor), ToColor(skin.AppBackgroundColor)) >= 3.5 &&
               Contrast(ToColor(skin.TextColor), ToColor(skin.PanelColor)) >= 3.5 &&
               Contrast(ToColor(skin.TextColor), ToColor(skin.ButtonColor)) >= 3.5;
    }

    public static bool IsValidHexColor(string value)
    {
        // Null or blank input is rejected before the converter is called.
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        try
        {
            // Validity here means WPF's ColorConverter can parse the string, so named colours such
            // as "Red" pass as well as #RGB, #ARGB, #RRGGBB and #AARRGGBB forms.
            ColorConverter.ConvertFromString(value);
            return true;
        }
        catch
        {
            return false;
        }
    }

    private static void EnsureReadable(ThemeSettings skin)
    {
        if (HasReadableContrast(skin))
        {
            return;
        }

        // Dark text is chosen only when both the app background and the button colour are light,
        // with luminance above 0.5; any other failing combination gets near-white text.
        var useDarkText = Luminance(ToColor(skin.AppBackgroundColor)) > 0.5 && Luminance(ToColor(skin.ButtonColor)) > 0.5;
        // Only the two text colours change and the backgrounds are kept; the change persists on
        // the caller's ThemeSettings.
        skin.TextColor = useDarkText ? "#FF111827" : "#FFF8FAFC";
        skin.SecondaryTextColor = useDarkText ? "#FF475569" : "#FFCBD5E1";
    }

    private static void SetColor(ResourceDictionary resources, string key, string value)
    {
        // The Color struct goes under the key itself. Replace swaps every "Color" in the key, so
        // MutedTextColor also yields MutedTextBrush.
        resources[key] = ToColor(value);
        // A brush in Application resources does not follow a replaced colour resource, so the
        // matching "...Brush" key (AccentColor -> AccentBrush) gets a brush of the new colour too.
        resources[key.Replace("Color", "Brush")] = new SolidColorBrush(ToColor(value));
    }

    private static Color ToColor(string value)
    {
        try
        {
            // Any exception, including one from a null or malformed string, yields
            // Colors.Transparent (#00FFFFFF). Because Luminance ignores alpha, it reads that value
            // as white.
            return (Color)ColorConverter.ConvertFromString(value);
        }
        catch
        {
            return Colors.Transparent;
        }
    }

    private static double Contrast(Color a, Color b)
    {
        var al = Luminance(a) + 0.05;
        var bl = Luminance(b) + 0.05;
        // Dividing the larger value by the smaller makes argument order irrelevant. The +0.05
        // keeps black from dividing by zero and bounds the ratio between 1 and 21 (white on black:
        // 1.05 / 0.05 = 21).
        return Math.Max(al, bl) / Math.Min(al, bl);
    }

    private static double Luminance(Color color)
    {
        double Channel(byte value)
        {
            var c = value / 255d;
            // Linearises an sRGB channel: values at or below 0.03928 use the linear segment and
            // the rest use the 2.4 power curve, so 255 maps to 1 and 0 maps to 0.
            return c <= 0.03928 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
        }

        // Green is weighted most, so pure green (about 0.72) reads far brighter than pure blue
        // (about 0.07).
        return 0.2126 * Channel(color.R) + 0.7152 * Channel(color.G) + 0.0722 * Channel(color.B);
    }

    private static LinearGradientBrush CreateGradient(string startColor, string endColor)
    {
        // StartPoint and EndPoint are relative to the painted element's bounds, so (0,0) to (1,1)
        // runs from top-left to bottom-right at any size.
        var brush = new LinearGradientBrush
        {
            StartPoint = new Point(0, 0),
            EndPoint = new Point(1, 1)
        };
        // Unparseable colours become transparent stops rather than exceptions.
        brush.GradientStops.Add(new GradientStop(ToColor(startColor), 0));
        brush.GradientStops.Add(new GradientStop(ToColor(endColor), 1));
        return brush;
    }
}
