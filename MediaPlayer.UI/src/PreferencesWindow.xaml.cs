/*
 * A preferences dialog that edits a caller-owned AppSettings object in place through data binding,
 * covering the screenshot folder, skin presets, hex theme colors and optional background, skin and
 * logo images. Edits go straight into _settings and its Skin; most handlers then call
 * ApplyAndRefresh, which clamps values, applies the skin, runs the caller's applySkin callback,
 * rebinds the controls and re-checks contrast. The _isLoading flag mutes the selection and text
 * handlers, and along with IsLoaded the slider handler, while the window itself reassigns
 * bindings, so programmatic updates are not taken as user edits. HexToBrushConverter turns stored
 * hex strings into brushes for bindings, falling back to one fixed color.
 */
using MediaPlayer.Settings;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace MediaPlayer.UI;

public partial class PreferencesWindow : Window
{
    /// <summary>
    /// The caller's settings object, edited in place, so changes reach the caller as they are made,
    /// before Save.
    /// </summary>
    private readonly AppSettings _settings;
    /// <summary>
    /// Caller-supplied callback that repaints its UI from the current settings; called after every
    /// change meant to show live.
    /// </summary>
    private readonly Action _applySkin;
    /// <summary>
    /// True while the window sets DataContext, ItemsSource or SelectedItem itself; handlers check
    /// it so those updates don't re-apply a preset or mark the skin as Custom.
    /// </summary>
    private bool _isLoading;

    public PreferencesWindow(AppSettings settings, Action applySkin)
    {
        InitializeComponent();

        _settings = settings;
        // Guarantees Skin exists, so later handlers dereference it without null checks.
        _settings.Skin ??= new ThemeSettings();
        _applySkin = applySkin;
        _isLoading = true;

        PresetBox.ItemsSource = SkinService.PresetNames;
        PreviewStretchBox.ItemsSource = new[] { "UniformToFill", "Uniform", "Fill", "Center", "Tile" };
        SkinTargetBox.ItemsSource = new[] { "AppBackground", "Panels", "Both" };
        DataContext = _settings;

        _isLoading = false;
        // Shows the contrast warning at once if the stored skin is already hard to read.
        UpdateContrastWarning();
    }

    private void BrowseClick(object sender, RoutedEventArgs e)
    {
        // Starts in the user's Pictures folder when no screenshot folder is set yet.
        using var dlg = new System.Windows.Forms.FolderBrowserDialog
        {
            Description = "Choose screenshot folder",
            SelectedPath = string.IsNullOrWhiteSpace(_settings.ScreenshotFolder)
                ? Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)
                : _settings.ScreenshotFolder,
            UseDescriptionForTitle = true
        };

        if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            _settings.ScreenshotFolder = dlg.SelectedPath;
            // Resetting the DataContext makes the bound folder box re-read the new path.
            RefreshBindings();
        }
    }

    private void PresetChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // RefreshBindings sets SelectedItem under the flag; without this check the preset it just
        // displayed would be applied again.
        if (_isLoading || PresetBox.SelectedItem is not string presetName)
            return;

        SkinService.ApplyPreset(_settings, presetName);
        _applySkin();
        RefreshBindings();
        UpdateContrastWarning();
    }

    private void ColorPickClick(object sender, RoutedEventArgs e)
    {
        // The button's Tag names the ThemeSettings property to edit, so one handler serves every
        // color button; unknown names are ignored.
        if (sender is not FrameworkElement element || element.Tag is not string propertyName)
            return;

        var property = typeof(ThemeSettings).GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);
        if (property is null)
            return;

        // A missing or malformed value opens the dialog on white, via ToDrawingColor.
        var currentValue = property.GetValue(_settings.Skin) as string;
        using var dialog = new System.Windows.Forms.ColorDialog
        {
            FullOpen = true,
            Color = ToDrawingColor(currentValue)
        };

        if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            return;

        // Stored as #AARRGGBB; for example, opaque red becomes "#FFFF0000", the 8-digit form
        // ToDrawingColor reads back.
        property.SetValue(_settings.Skin, $"#{dialog.Color.A:X2}{dialog.Color.R:X2}{dialog.Color.G:X2}{dialog.Color.B:X2}");
        // Any hand-picked color detaches the skin from its named preset.
        _settings.Skin.PresetName = "Custom";
        // Keeps the top-level AccentColor mirrored with the skin's accent, in case the edited
        // property was the accent.
        _settings.AccentColor = _settings.Skin.AccentColor;
        ApplyAndRefresh();
    }

    private void ApplySkinClick(object sender, RoutedEventArgs e)
    {
        // Invalid hex leaves the settings untouched and HexWarning visible.
        if (!ValidateHexFields())
            return;

        // Keeps an existing preset name and only fills in "Custom" when it is blank.
        _settings.Skin.PresetName = string.IsNullOrWhiteSpace(_settings.Skin.PresetName) ? "Custom" : _settings.Skin.PresetName;
        _settings.AccentColor = _settings.Skin.AccentColor;
        ClampVisualSettings();
        ApplyAndRefresh();
    }

    private void ResetSkinClick(object sender, RoutedEventArgs e)
    {
        SkinService.Reset(_settings);
        _applySkin();
        RefreshBindings();
        UpdateContrastWarning();
    }

    private void SaveClick(object sender, RoutedEventArgs e)
    {
        if (!ValidateHexFields())
            return;

        // Same mirroring and clamping as Apply, but only the callback runs; setting DialogResult
        // closes the dialog.
        _settings.AccentColor = _settings.Skin.AccentColor;
        ClampVisualSettings();
        _applySkin();
        DialogResult = true;
    }

    private void PickBackgroundImageClick(object sender, RoutedEventArgs e)
    {
        var path = PickImagePath("Choose background image");
        if (path is null)
            return;

        _settings.CustomBackgroundImagePath = path;
        _settings.UseCustomBackgroundImage = true;
        // A zero or negative opacity would hide the new image, so it becomes fully opaque; for
        // example, 0 becomes 1.0, while 1.4 clamps to 1.
        _settings.BackgroundImageOpacity = _settings.BackgroundImageOpacity <= 0 ? 1.0 : Math.Clamp(_settings.BackgroundImageOpacity, 0, 1);
        _settings.Skin.PresetName = "Custom Photo Skin";
        ApplyAndRefresh();
    }

    private void ResetBackgroundImageClick(object sender, RoutedEventArgs e)
    {
        // Cleared to empty rather than null; the stretch and opacity values match the defaults
        // used elsewhere in this window.
        _settings.CustomBackgroundImagePath = string.Empty;
        _settings.UseCustomBackgroundImage = false;
        _settings.BackgroundStretchMode = "UniformToFill";
        _settings.BackgroundImageOpacity = 1.0;
        ApplyAndRefresh();
    }

    private void PickSkinImageClick(object sender, RoutedEventArgs e)
    {
        var path = PickImagePath("Choose UI skin image");
        if (path is null)
            return;

        _settings.CustomSkinImagePath = path;
        _settings.UseCustomSkinImage = true;
        // Same rule with a faint default: 0 becomes 0.18, 0.5 stays 0.5.
        _settings.SkinImageOpacity = _settings.SkinImageOpacity <= 0 ? 0.18 : Math.Clamp(_settings.SkinImageOpacity, 0, 1);
        _settings.Skin.PresetName = "Custom Photo Skin";
        ApplyAndRefresh();
    }

    private void ResetSkinImageClick(object sender, RoutedEventArgs e)
    {
        _settings.CustomSkinImagePath = string.Empty;
        _settings.UseCustomSkinImage = false;
        _settings.SkinImageTarget = "AppBackground";
        _settings.SkinImageOpacity = 0.18;
        ApplyAndRefresh();
    }

    private void PickBrandLogoClick(object sender, RoutedEventArgs e)
    {
        var path = PickImagePath("Choose brand logo");
        if (path is null)
            return;

        _settings.CustomBrandLogoPath = path;
        _settings.UseCustomBrandLogo = true;
        ApplyAndRefresh();
    }

    private void ResetBrandLogoClick(object sender, RoutedEventArgs e)
    {
        _settings.CustomBrandLogoPath = string.Empty;
        _settings.UseCustomBrandLogo = false;
        ApplyAndRefresh();
    }

    private void ColorTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        if (_isLoading)
            return;

        // Typing in any color box marks the skin Custom; the warning stays visible while any color
        // field is invalid.
        _settings.Skin.PresetName = "Custom";
        HexWarning.Visibility = ValidateHexFields() ? Visibility.Collapsed : Visibility.Visible;
    }

    private void VisualSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // Ignores slider events raised before the window has loaded or during a rebind; only
        // clamping and the callback run here, with no rebind during a drag.
        if (_isLoading || !IsLoaded)
            return;

        ClampVisualSettings();
        _applySkin();
    }

    /// <summary>
    /// Clamp first so the skin and callback see valid values, apply before rebinding so the
    /// controls show applied values, and check contrast last against the final Skin.
    /// </summary>
    private void ApplyAndRefresh()
    {
        ClampVisualSettings();
        SkinService.Apply(_settings.Skin);
        _applySkin();
        RefreshBindings();
        UpdateContrastWarning();
    }

    private void ClampVisualSettings()
    {
        // Opacities are forced into 0..1; for example, 1.5 becomes 1 and -0.2 becomes 0.
        _settings.BackgroundImageOpacity = Math.Clamp(_settings.BackgroundImageOpacity, 0, 1);
        _settings.SkinImageOpacity = Math.Clamp(_settings.SkinImageOpacity, 0, 1);
        if (string.IsNullOrWhiteSpace(_settings.BackgroundStretchMode))
            _settings.BackgroundStretchMode = "UniformToFill";
        if (string.IsNullOrWhiteSpace(_settings.SkinImageTarget))
            _settings.SkinImageTarget = "AppBackground";
    }

    /// <summary>
    /// Setting DataContext to null and back forces every binding to re-read _settings; the flag
    /// keeps the resulting SelectionChanged events from acting as edits.
    /// </summary>
    private void RefreshBindings()
    {
        _isLoading = true;
        DataContext = null;
        DataContext = _settings;
        PresetBox.ItemsSource = SkinService.PresetNames;
        PreviewStretchBox.ItemsSource = new[] { "UniformToFill", "Uniform", "Fill", "Center", "Tile" };
        SkinTargetBox.ItemsSource = new[] { "AppBackground", "Panels", "Both" };
        // A preset name not in PresetNames leaves the box without a selection.
        PresetBox.SelectedItem = _settings.Skin.PresetName;
        PreviewStretchBox.SelectedItem = _settings.BackgroundStretchMode;
        SkinTargetBox.SelectedItem = _settings.SkinImageTarget;
        _isLoading = false;
    }

    private void UpdateContrastWarning()
    {
        ContrastWarning.Visibility = SkinService.HasReadableContrast(_settings.Skin)
            ? Visibility.Collapsed
            : Visibility.Visible;
    }

    /// <summary>
    /// Accepts only the 8-digit AARRGGBB form, with or without leading '#'; empty input, other
    /// lengths such as "#FF0000", or bad hex digits all yield white.
    /// </summary>
    private static System.Drawing.Color ToDrawingColor(string? value)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(value))
                return System.Drawing.Color.White;

            var cleaned = value.TrimStart('#');
            if (cleaned.Length == 8)
            {
                var a = Convert.ToByte(cleaned[..2], 16);
                var r = Convert.ToByte(cleaned.Substring(2, 2), 16);
                var g = Convert.ToByte(cleaned.Substring(4, 2), 16);
                var b = Convert.ToByte(cleaned.Substring(6, 2), 16);
                return System.Drawing.Color.FromArgb(a, r, g, b);
            }
        }
        catch
        {
            // Fall back to a safe color if the stored value is invalid.
        }

        return System.Drawing.Color.White;
    }

    /// <summary>
    /// Returns null on cancel, so callers leave the settings unchanged.
    /// </summary>
    private static string? PickImagePath(string title)
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = title,
            Filter = "Image files|*.png;*.jpg;*.jpeg;*.webp|PNG|*.png|JPEG|*.jpg;*.jpeg|WebP|*.webp|All files|*.*",
            CheckFileExists = true,
            Multiselect = false
        };

        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }

    private bool ValidateHexFields()
    {
        // Checks every public ThemeSettings property whose name ends in "Color", so a new such
        // property is validated automatically; a non-string value reaches IsValidHexColor as null.
        var isValid = typeof(ThemeSettings)
            .GetProperties(BindingFlags.Instance | BindingFlags.Public)
            .Where(property => property.Name.EndsWith("Color", StringComparison.Ordinal))
            .All(property => SkinService.IsValidHexColor(property.GetValue(_settings.Skin) as string));

        HexWarning.Visibility = isValid ? Visibility.Collapsed : Visibility.Visible;
        return isValid;
    }
}

/// <summary>
/// One-way converter from a hex string to a SolidColorBrush.
/// </summary>
public sealed class HexToBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            // Validated with IsValidHexColor first; any exception thrown while converting is
            // swallowed.
            if (value is string hex && SkinService.IsValidHexColor(hex))
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        }
        catch
        {
        }

        // Non-string, invalid or unparsable input yields a brush of this fixed color, so the
        // binding always receives a brush rather than null.
        return new SolidColorBrush(Color.FromRgb(17, 24, 39));
    }

    /// <summary>
    /// Binding.DoNothing leaves the source value unchanged, since brushes are never converted back
    /// to hex.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
}
