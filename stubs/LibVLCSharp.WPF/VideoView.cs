// Stand-in for LibVLCSharp.WPF, which is not served off Windows, so that the UI compiles there.
// It holds only what MainWindow.xaml uses: a control with a bindable MediaPlayer. It shows no
// video; on Windows the build takes the real package.
using System.Windows;
using System.Windows.Controls;

namespace LibVLCSharp.WPF;

public class VideoView : ContentControl
{
    public static readonly DependencyProperty MediaPlayerProperty =
        DependencyProperty.Register(nameof(MediaPlayer), typeof(LibVLCSharp.Shared.MediaPlayer), typeof(VideoView));

    public LibVLCSharp.Shared.MediaPlayer? MediaPlayer
    {
        get => (LibVLCSharp.Shared.MediaPlayer?)GetValue(MediaPlayerProperty);
        set => SetValue(MediaPlayerProperty, value);
    }
}
