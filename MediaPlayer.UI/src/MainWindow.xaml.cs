/*
 * Code-behind for the main player window. It passes control events (sliders, option lists, check
 * boxes, menus, file drops and keys) to the MainViewModel, which does the player work. It also
 * manages the window's own layout: fullscreen, a mini player, a cinema mode, and two side panels
 * that open when the pointer nears an edge. Panels close after a three-second timer unless the
 * pointer is over them, the right panel is pinned, or a compact mode is active. The _is* flags
 * hold this state across handlers, and the _previous* fields hold snapshots that are restored when
 * a mode is left. The right panel slides through a TranslateTransform, and collapsing it waits
 * until the slide finishes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MediaPlayer.Models;
using MediaPlayer.UI.ViewModels;

namespace MediaPlayer.UI;

public partial class MainWindow : Window
{
    /// <summary>
    /// Also serves as the DataContext, so XAML bindings and these handlers work on the same
    /// instance.
    /// </summary>
    private readonly MainViewModel _viewModel;
    /// <summary>
    /// Fullscreen snapshot. It is written only when fullscreen is entered and read back when it is
    /// left.
    /// </summary>
    private WindowState _previousState;
    private WindowStyle _previousStyle;
    private ResizeMode _previousResizeMode;
    /// <summary>
    /// Compact-mode snapshot taken by CaptureLayout. A zero width or size counts as never captured,
    /// and ExitCompactModes then uses fallbacks.
    /// </summary>
    private GridLength _previousLeftWidth;
    private GridLength _previousRightWidth;
    private double _previousWidth;
    private double _previousHeight;
    /// <summary>
    /// One-shot timer: each tick stops it, and StartPanelHideTimer restarts it.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _panelHideTimer;
    private bool _isFullscreen;
    private bool _isMiniPlayer;
    private bool _isCinemaMode;
    /// <summary>
    /// Set on SidePanelMouseEnter and cleared on SidePanelMouseLeave, so the timer never hides the
    /// panel under the pointer.
    /// </summary>
    private bool _isPointerOverSidePanel;
    /// <summary>
    /// While true, the right settings panel stays open. The value is mirrored to the view model's
    /// IsAdvancedPanelPinned.
    /// </summary>
    private bool _isAdvancedPanelPinned;

    public MainWindow(MainViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
        // Whenever either 3D status text changes, the 3D button goes back to its default look. The
        // loaded settings place the window; they may have arrived before this handler was added.
        _viewModel.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName is nameof(MainViewModel.ThreeDStatusText) or nameof(MainViewModel.ThreeDRenderStatusText))
            {
                // Resetting here means a 3D status change clears the highlight that ThreeD*Changed
                // set. Those handlers call SetThreeDButtonActive after ApplyThreeDSettings, so
                // their value is the one that remains.
                SetThreeDButtonActive(false);
            }
            else if (args.PropertyName == nameof(MainViewModel.Settings))
            {
                ApplyWindowSettings();
            }
        };
        ApplyWindowSettings();
        // DispatcherTimer ticks on the UI thread, so the tick handler can change controls
        // directly.
        _panelHideTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        _panelHideTimer.Tick += (_, _) =>
        {
            _panelHideTimer.Stop();
            // When any of these conditions holds, the panels stay open. The timer is not
            // restarted, so they stay open until the next StartPanelHideTimer and tick.
            if (!_isPointerOverSidePanel && !_isCinemaMode && !_isMiniPlayer && !_isAdvancedPanelPinned)
            {
                HideSidePanels();
            }
        };
    }

    /// <summary>
    /// Puts the window where SaveWindowAsync left it, when positions are remembered, and applies
    /// always-on-top.
    /// </summary>
    private void ApplyWindowSettings()
    {
        var settings = _viewModel.Settings;
        // Always-on-top is applied every time, but position and size are applied only when
        // RememberWindowPosition is set. The saved values are used as they are.
        Topmost = settings.AlwaysOnTop;
        if (settings.RememberWindowPosition)
        {
            Left = settings.WindowLeft;
            Top = settings.WindowTop;
            Width = settings.WindowWidth;
            Height = settings.WindowHeight;
        }
    }

    private void WindowLoaded(object sender, RoutedEventArgs e)
    {
        // At startup nothing is pinned, so both panels are collapsed.
        HideSidePanels();
    }

    private async void PlaylistDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        await _viewModel.PlaySelectedAsync();
    }

    private async void WindowDrop(object sender, DragEventArgs e)
    {
        // Only file-list drops are handled; any other dragged data is ignored.
        if (e.Data.GetData(DataFormats.FileDrop) is string[] paths)
        {
            await _viewModel.AddFilesAsync(paths);
        }
    }

    private async void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        await _viewModel.SaveWindowAsync(this);
    }

    private void VideoSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // Controls can raise change events while the XAML is still loading. Checking IsLoaded
        // skips those early events, here and in the other change handlers.
        if (IsLoaded)
        {
            _viewModel.ApplyVideoAdjustments();
        }
    }

    private void VideoOptionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (IsLoaded)
        {
            _viewModel.ApplyVideoAdjustments();
        }
    }

    private void VideoCheckChanged(object sender, RoutedEventArgs e)
    {
        if (IsLoaded)
        {
            _viewModel.ApplyVideoAdjustments();
        }
    }



    private void ThreeDOptionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (IsLoaded)
        {
            // While the view model reports it is updating the 3D selection, the handler returns
            // without applying or changing the button highlight.
            if (_viewModel.IsUpdatingThreeDSelection)
            {
                return;
            }
            _viewModel.ApplyThreeDSettings();
            // The highlight follows whether 3D rendering ended up enabled after the settings were
            // applied.
            SetThreeDButtonActive(_viewModel.ThreeDRenderSettings.IsEnabled);
        }
    }

    private void ThreeDSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (IsLoaded)
        {
            if (_viewModel.IsUpdatingThreeDSelection)
            {
                return;
            }
            _viewModel.ApplyThreeDSettings();
            SetThreeDButtonActive(_viewModel.ThreeDRenderSettings.IsEnabled);
        }
    }

    private void ThreeDCheckChanged(object sender, RoutedEventArgs e)
    {
        if (IsLoaded)
        {
            if (_viewModel.IsUpdatingThreeDSelection)
            {
                return;
            }
            _viewModel.ApplyThreeDSettings();
            SetThreeDButtonActive(_viewModel.ThreeDRenderSettings.IsEnabled);
        }
    }

    private void RendererOptionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (!IsLoaded)
        {
            return;
        }
        if (_viewModel.IsUpdatingThreeDSelection)
        {
            return;
        }
        // Unlike the other 3D handlers, a renderer change leaves the 3D button highlight as it is.
        _viewModel.ApplyThreeDSettings();
    }

    private void AudioSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (IsLoaded)
        {
            _viewModel.ApplyAudioSettings();
        }
    }

    private void SubtitleSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (IsLoaded)
        {
            _viewModel.ApplySubtitleSettings();
        }
    }

    private void SubtitleOptionChanged(object sender, RoutedEventArgs e)
    {
        if (IsLoaded)
        {
            _viewModel.ApplySubtitleSettings();
        }
    }

    private void FullscreenClick(object sender, RoutedEventArgs e)
    {
        ToggleFullscreen();
    }

    private void MiniPlayerClick(object sender, RoutedEventArgs e)
    {
        EnterMiniPlayer();
    }

    private void CinemaModeClick(object sender, RoutedEventArgs e)
    {
        // Cinema mode toggles on this button. The mini player is left through
        // ReturnFullPlayerClick or Escape.
        if (_isCinemaMode)
        {
            ExitCompactModes();
            return;
        }
        EnterCinemaMode();
    }

    private void ReturnFullPlayerClick(object sender, RoutedEventArgs e)
    {
        ExitCompactModes();
    }

    private void AdvanceClick(object sender, RoutedEventArgs e)
    {
        _isAdvancedPanelPinned = !_isAdvancedPanelPinned;
        _viewModel.IsAdvancedPanelPinned = _isAdvancedPanelPinned;
        if (_isAdvancedPanelPinned)
        {
            // Pinning closes the playlist panel, so only the settings panel shows.
            HideLeftPanel();
            SetAdvanceButtonActive(true);
            ShowRightPanel(pinned: true);
        }
        else
        {
            SetAdvanceButtonActive(false);
            // The flag is cleared before this call, so HideRightPanel also resets the button and
            // lets the slide-out collapse the panel.
            HideRightPanel(animated: true);
        }
    }

    private void ThreeDButtonClick(object sender, RoutedEventArgs e)
    {
        // The 3D button always pins the panel open with the 3D section expanded; it never toggles
        // the pin off.
        _isAdvancedPanelPinned = true;
        _viewModel.IsAdvancedPanelPinned = true;
        _viewModel.IsThreeDSectionExpanded = true;
        SetAdvanceButtonActive(true);
        SetThreeDButtonActive(false);
        ShowRightPanel(pinned: true);
    }

    private void AccentColorClick(object sender, RoutedEventArgs e)
    {
        // The dialog always opens on the same fixed colour, not on the current accent.
        using var dialog = new System.Windows.Forms.ColorDialog
        {
            FullOpen = true,
            Color = System.Drawing.Color.FromArgb(0x4d, 0xa3, 0xff)
        };
        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            // Converts from System.Drawing to a WPF colour. ToString gives the #AARRGGBB form, so
            // opaque red is stored as "#FFFF0000".
            var color = System.Windows.Media.Color.FromArgb(dialog.Color.A, dialog.Color.R, dialog.Color.G, dialog.Color.B);
            _viewModel.Settings.AccentColor = color.ToString();
            _viewModel.Settings.Skin.AccentColor = color.ToString();
            // The new accent is re-applied at once to both settings objects, but it is not saved
            // here.
            SkinService.Apply(_viewModel.Settings.Skin);
        }
    }

    private void SpeedMenuClick(object sender, RoutedEventArgs e)
    {
        // The Tag is parsed with the invariant culture, so "1.5" reads the same in every locale.
        // Items with a missing or non-numeric Tag do nothing.
        if (sender is System.Windows.Controls.MenuItem item &&
            item.Tag is string value &&
            double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var speed))
        {
            _viewModel.SelectedPlaybackSpeed = speed;
        }
    }

    private void ExitClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void RecentFileClick(object sender, RoutedEventArgs e)
    {
        // The menu item's Header is the file path itself.
        if (sender is System.Windows.Controls.MenuItem item && item.Header is string path)
        {
            _viewModel.OpenRecentCommand.Execute(path);
        }
    }

    private async void PreferencesClick(object sender, RoutedEventArgs e)
    {
        // The dialog edits the live settings object and can call ApplyVisualSettings to preview
        // changes.
        var preferences = new PreferencesWindow(_viewModel.Settings, _viewModel.ApplyVisualSettings)
        {
            Owner = this
        };
        var result = preferences.ShowDialog();
        // ShowDialog returns a nullable bool; settings are saved only on true, not on false or
        // null.
        if (result == true)
        {
            await _viewModel.SaveSettingsAsync();
        }
    }

    private void SplashImageFailed(object sender, ExceptionRoutedEventArgs e)
    {
        if (sender is FrameworkElement element)
        {
            // A collapsed element takes no layout space, so a splash image that fails leaves no
            // empty gap.
            element.Visibility = Visibility.Collapsed;
        }
    }

    private void WindowKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // Any Ctrl combination returns before every shortcut below, including F11, Alt+Enter and
        // Escape.
        if (System.Windows.Input.Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Control))
        {
            return;
        }

        if (e.OriginalSource is System.Windows.Controls.Primitives.TextBoxBase)
        {
            // Keys typed into a text box reach it, so the single-key shortcuts are skipped there.
        }
        else if (e.Key == System.Windows.Input.Key.Space)
        {
            _viewModel.PlayPauseCommand.Execute(null);
            e.Handled = true;
        }
        else if (e.Key == System.Windows.Input.Key.S)
        {
            _viewModel.StopCommand.Execute(null);
            e.Handled = true;
        }
        else if (e.Key == System.Windows.Input.Key.Left)
        {
            // The seek runs without being awaited. Left and Right move back and forward by 5
            // seconds.
            _ = _viewModel.SeekRelativeAsync(TimeSpan.FromSeconds(-5));
            e.Handled = true;
        }
        else if (e.Key == System.Windows.Input.Key.Right)
        {
            _ = _viewModel.SeekRelativeAsync(TimeSpan.FromSeconds(5));
            e.Handled = true;
        }
        else if (e.Key == System.Windows.Input.Key.Up)
        {
            // Up and Down step the volume by 5 in the view model.
            _viewModel.AdjustVolume(5);
            e.Handled = true;
        }
        else if (e.Key == System.Windows.Input.Key.Down)
        {
            _viewModel.AdjustVolume(-5);
            e.Handled = true;
        }
        else if (e.Key == System.Windows.Input.Key.M)
        {
            _viewModel.ToggleMuteCommand.Execute(null);
            e.Handled = true;
        }
        else if (e.Key == System.Windows.Input.Key.F)
        {
            ToggleFullscreen();
            e.Handled = true;
        }

        // This is a separate check rather than part of the chain above, so F11 and Alt+Enter are
        // tested on every key press. With Alt held, WPF reports the key in SystemKey.
        if (e.Key == System.Windows.Input.Key.F11 ||
            (e.SystemKey == System.Windows.Input.Key.Enter && System.Windows.Input.Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Alt)))
        {
            ToggleFullscreen();
            e.Handled = true;
        }

        // Escape is checked outside the chain, like F11, so it also works while a text box has
        // focus. Fullscreen and a compact mode can both be on at once; Escape leaves both in turn.
        if (e.Key == System.Windows.Input.Key.Escape &&
            (_isFullscreen || _isCinemaMode || _isMiniPlayer))
        {
            if (_isFullscreen)
            {
                ToggleFullscreen();
            }
            if (_isCinemaMode || _isMiniPlayer)
            {
                ExitCompactModes();
            }
            e.Handled = true;
        }
    }

    private void VideoHostMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Only a ClickCount of exactly 2 toggles, so a third quick click does not toggle again.
        if (e.ClickCount == 2)
        {
            ToggleFullscreen();
            e.Handled = true;
        }
    }

    private void RootShellMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (_isCinemaMode || _isMiniPlayer)
        {
            return;
        }

        // The edge zones are 12 pixels wide. At a width of 1000 the right zone starts at X 988.
        // Math.Max keeps the right threshold from going negative when the shell is very narrow.
        var position = e.GetPosition(RootShell);
        if (position.X <= 12)
        {
            ShowLeftPanel();
        }
        else if (position.X >= Math.Max(0, RootShell.ActualWidth - 12))
        {
            ShowRightPanel();
        }
    }

    private void RootShellPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (_isAdvancedPanelPinned || _isCinemaMode || _isMiniPlayer)
        {
            return;
        }
        // Clicking outside an open, unpinned settings panel closes it. Clicks inside it do not,
        // and the playlist panel is left alone.
        if (SettingsPanel.Visibility == Visibility.Visible && !SettingsPanel.IsMouseOver)
        {
            HideRightPanel(animated: true);
        }
    }

    private void LeftEdgeHotspotMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
        ShowLeftPanel();
    }

    private void RightEdgeHotspotMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
        ShowRightPanel();
    }

    private void SidePanelMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
        _isPointerOverSidePanel = true;
        // Stopping the timer here means leaving the panel later gives a full three seconds before
        // it hides.
        _panelHideTimer.Stop();
    }

    private void SidePanelMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
        _isPointerOverSidePanel = false;
        StartPanelHideTimer();
    }

    private void ToggleFullscreen()
    {
        if (!_isFullscreen)
        {
            // A pinned settings panel stays visible in fullscreen; the playlist panel is always
            // hidden.
            if (!_isAdvancedPanelPinned)
            {
                HideRightPanel(animated: true);
            }
            HideLeftPanel();
            // The snapshot is taken before anything changes, so leaving fullscreen restores the
            // exact earlier values, including a window that was already maximized.
            _previousState = WindowState;
            _previousStyle = WindowStyle;
            _previousResizeMode = ResizeMode;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowState = WindowState.Maximized;
        }
        else
        {
            WindowStyle = _previousStyle;
            ResizeMode = _previousResizeMode;
            WindowState = _previousState;
        }

        // The flag flips last, so the branch above acts on the state from before the toggle.
        _isFullscreen = !_isFullscreen;
    }

    private void EnterMiniPlayer()
    {
        // The layout is captured only when entering from outside mini mode. Entering from cinema
        // mode captures the cinema layout with zero-width columns, so leaving later uses the 290
        // and 330 fallbacks.
        if (!_isMiniPlayer)
        {
            CaptureLayout();
        }
        _isMiniPlayer = true;
        _isCinemaMode = false;
        ApplyCompactLayout(hideTopMenu: true, showMiniTitle: true);
        // The mini player has a fixed 560 by 250 size and is forced on top. ExitCompactModes puts
        // Topmost back to the saved setting.
        Width = 560;
        Height = 250;
        Topmost = true;
    }

    private void EnterCinemaMode()
    {
        if (!_isCinemaMode)
        {
            CaptureLayout();
        }
        _isCinemaMode = true;
        _isMiniPlayer = false;
        // Cinema mode keeps the menu and the window size; only the columns and some controls
        // change.
        ApplyCompactLayout(hideTopMenu: false, showMiniTitle: false);
    }

    private void ExitCompactModes()
    {
        // The columns are often zero when captured, because hidden panels have zero width. In that
        // case the fixed 290 and 330 widths are used.
        LeftColumn.Width = _previousLeftWidth.Value > 0 ? _previousLeftWidth : new GridLength(290);
        RightColumn.Width = _previousRightWidth.Value > 0 ? _previousRightWidth : new GridLength(330);
        PlaylistPanel.Visibility = Visibility.Visible;
        SettingsPanel.Visibility = Visibility.Visible;
        MainMenu.Visibility = Visibility.Visible;
        TopOptions.Visibility = Visibility.Visible;
        ReturnFullButton.Visibility = Visibility.Collapsed;
        MiniTitleText.Visibility = Visibility.Collapsed;
        RepeatBox.Visibility = Visibility.Visible;
        ShuffleBox.Visibility = Visibility.Visible;
        FullscreenButton.Visibility = Visibility.Visible;
        // A zero size means nothing was captured, so the current window size is kept.
        if (_previousWidth > 0 && _previousHeight > 0)
        {
            Width = _previousWidth;
            Height = _previousHeight;
        }
        Topmost = _viewModel.Settings.AlwaysOnTop;
        _isMiniPlayer = false;
        _isCinemaMode = false;
        // Leaving a compact mode always unpins, so HideSidePanels below also closes the settings
        // panel.
        _isAdvancedPanelPinned = false;
        // SettingsPanel was made visible above, so the right panel takes the animated path and
        // collapses when the slide ends. The left column drops to zero at once.
        HideSidePanels();
    }

    private void CaptureLayout()
    {
        // GridLength is a struct, so these are copies that later column changes won't affect.
        _previousLeftWidth = LeftColumn.Width;
        _previousRightWidth = RightColumn.Width;
        _previousWidth = Width;
        _previousHeight = Height;
    }

    private void ApplyCompactLayout(bool hideTopMenu, bool showMiniTitle)
    {
        LeftColumn.Width = new GridLength(0);
        RightColumn.Width = new GridLength(0);
        PlaylistPanel.Visibility = Visibility.Collapsed;
        // The non-animated path collapses the panel even when it is pinned, so compact modes
        // always close it.
        HideRightPanel(animated: false);
        _viewModel.IsPlaylistPanelOpen = false;
        _viewModel.IsAdvancedPanelOpen = false;
        ReturnFullButton.Visibility = Visibility.Visible;
        MainMenu.Visibility = hideTopMenu ? Visibility.Collapsed : Visibility.Visible;
        TopOptions.Visibility = Visibility.Visible;
        MiniTitleText.Visibility = showMiniTitle ? Visibility.Visible : Visibility.Collapsed;
        // showMiniTitle also marks the mini player: it hides repeat, shuffle and fullscreen, which
        // cinema mode keeps.
        RepeatBox.Visibility = showMiniTitle ? Visibility.Collapsed : Visibility.Visible;
        ShuffleBox.Visibility = showMiniTitle ? Visibility.Collapsed : Visibility.Visible;
        FullscreenButton.Visibility = showMiniTitle ? Visibility.Collapsed : Visibility.Visible;
    }

    private void ShowLeftPanel()
    {
        // In compact modes, edge hover and clicks don't reopen the columns.
        if (_isCinemaMode || _isMiniPlayer)
        {
            return;
        }

        LeftColumn.Width = new GridLength(310);
        PlaylistPanel.Visibility = Visibility.Visible;
        _viewModel.IsPlaylistPanelOpen = true;
        StartPanelHideTimer();
    }

    private void ShowRightPanel(bool pinned = false)
    {
        if (_isCinemaMode || _isMiniPlayer)
        {
            return;
        }

        // This call can pin the panel but never unpins it, so hovering the edge while pinned keeps
        // the pin. Unpinning happens in AdvanceClick and ExitCompactModes.
        _isAdvancedPanelPinned = pinned || _isAdvancedPanelPinned;
        _viewModel.IsAdvancedPanelPinned = _isAdvancedPanelPinned;
        RightColumn.Width = new GridLength(390);
        SettingsPanel.Visibility = Visibility.Visible;
        _viewModel.IsAdvancedPanelOpen = true;
        // X 0 is on screen and X 390 is fully off to the right, matching the 390 column width.
        AnimateSettingsPanel(0);
        // A pinned panel gets no countdown; an unpinned one gets the usual three seconds.
        if (!_isAdvancedPanelPinned)
        {
            StartPanelHideTimer();
        }
    }

    private void HideSidePanels()
    {
        HideLeftPanel();
        if (!_isAdvancedPanelPinned)
        {
            HideRightPanel(animated: true);
        }
    }

    private void HideLeftPanel()
    {
        LeftColumn.Width = new GridLength(0);
        PlaylistPanel.Visibility = Visibility.Collapsed;
        _viewModel.IsPlaylistPanelOpen = false;
    }

    private void StartPanelHideTimer()
    {
        // Stopping before starting restarts the interval, so each call gives a full three seconds
        // from now.
        _panelHideTimer.Stop();
        _panelHideTimer.Start();
    }

    private void HideRightPanel(bool animated)
    {
        if (!_isAdvancedPanelPinned)
        {
            SetAdvanceButtonActive(false);
        }

        // The slide runs only when the panel is visible; otherwise it is collapsed at once.
        if (animated && SettingsPanel.Visibility == Visibility.Visible)
        {
            var animation = CreatePanelAnimation(to: 390);
            animation.Completed += (_, _) =>
            {
                // The pin is checked again on completion, because the panel may be pinned during
                // the 260 ms slide, and then it stays open.
                if (!_isAdvancedPanelPinned)
                {
                    SettingsPanel.Visibility = Visibility.Collapsed;
                    RightColumn.Width = new GridLength(0);
                    _viewModel.IsAdvancedPanelOpen = false;
                }
            };
            SettingsPanelTransform.BeginAnimation(System.Windows.Media.TranslateTransform.XProperty, animation);
        }
        else
        {
            SettingsPanelTransform.X = 390;
            SettingsPanel.Visibility = Visibility.Collapsed;
            RightColumn.Width = new GridLength(0);
            _viewModel.IsAdvancedPanelOpen = false;
        }
    }

    private void AnimateSettingsPanel(double to)
    {
        // With no From value, the slide starts from the current X, so reversing partway through
        // carries on smoothly.
        SettingsPanelTransform.BeginAnimation(System.Windows.Media.TranslateTransform.XProperty, CreatePanelAnimation(to));
    }

    private void SetAdvanceButtonActive(bool active)
    {
        if (active)
        {
            // The brushes come from application resources. A missing key gives null through the as
            // cast.
            AdvanceButton.Background = System.Windows.Application.Current.Resources["PremiumActiveButtonBrush"] as Brush;
            AdvanceButton.BorderBrush = System.Windows.Application.Current.Resources["AccentBrush"] as Brush;
            // Only the Advance button gets a glow when active; the 3D button gets brushes only.
            AdvanceButton.Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                Color = Color.FromRgb(0x22, 0xd3, 0xee),
                BlurRadius = 24,
                ShadowDepth = 0,
                Opacity = 0.65
            };
        }
        else
        {
            // ClearValue returns each property to its style or default value instead of setting a
            // particular brush.
            AdvanceButton.ClearValue(System.Windows.Controls.Control.BackgroundProperty);
            AdvanceButton.ClearValue(System.Windows.Controls.Control.BorderBrushProperty);
            AdvanceButton.ClearValue(UIElement.EffectProperty);
        }
    }

    private void SetThreeDButtonActive(bool active)
    {
        // The values are always cleared first, so the active state starts from the defaults and
        // the inactive state fully restores them.
        ThreeDButton.ClearValue(System.Windows.Controls.Control.BackgroundProperty);
        ThreeDButton.ClearValue(System.Windows.Controls.Control.BorderBrushProperty);
        ThreeDButton.ClearValue(UIElement.EffectProperty);
        if (active)
        {
            ThreeDButton.Background = System.Windows.Application.Current.Resources["PremiumActiveButtonBrush"] as Brush;
            ThreeDButton.BorderBrush = System.Windows.Application.Current.Resources["AccentBrush"] as Brush;
        }
    }

    private static DoubleAnimation CreatePanelAnimation(double to)
    {
        // All panel slides share this 260 ms ease-out curve; only the target X changes.
        return new DoubleAnimation
        {
            To = to,
            Duration = TimeSpan.FromMilliseconds(260),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };
    }
}
