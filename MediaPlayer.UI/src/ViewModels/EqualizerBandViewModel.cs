/*
 * Holds one equalizer band's fixed label and position, plus an adjustable gain whose setter goes
 * through SetProperty for binding.
 */
using MediaPlayer.Helpers;

namespace MediaPlayer.UI.ViewModels;

public sealed class EqualizerBandViewModel : ObservableObject
{
    private double _gain;

    public EqualizerBandViewModel(string label, int index)
    {
        Label = label;
        Index = index;
    }

    public string Label { get; }
    public int Index { get; }

    public double Gain
    {
        get => _gain;
        set => SetProperty(ref _gain, value);
    }
}
