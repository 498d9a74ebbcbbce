/*
 * Holds one color palette as hex strings plus the name of its preset, and tells bound views when
 * any entry changes. Each of the fourteen property setters passes its backing field to Set, which
 * stores the new value and raises PropertyChanged with that property's name. When the value is
 * unchanged, Set does nothing. The field initializers make up the starting palette.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MediaPlayer.Settings
{
    public sealed class ThemeSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Changing a color leaves this name as it was, so the name can stop matching the palette.
        /// </summary>
        private string _presetName = "Reach Neon";
        private string _appBackgroundColor = "#FF070A18";
        private string _playerBackgroundColor = "#FF050712";
        private string _panelColor = "#F0141B33";
        private string _contentBoxColor = "#FF141B33";
        private string _buttonColor = "#FF1B2A55";
        private string _buttonHoverColor = "#FF31466C";
        private string _buttonSelectedColor = "#FF2563EB";
        private string _accentColor = "#FF22D3EE";
        private string _textColor = "#FFF4F7FF";
        private string _secondaryTextColor = "#FFAAB6D8";
        private string _borderColor = "#FF334066";
        private string _sliderColor = "#FF22D3EE";
        private string _menuColor = "#FF111827";

        /// <summary>
        /// Raised only from Set, after the field already holds the new value.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        public string PresetName
        {
            get => _presetName;
            set => Set(ref _presetName, value);
        }

        public string AppBackgroundColor
        {
            get => _appBackgroundColor;
            set => Set(ref _appBackgroundColor, value);
        }

        public string PlayerBackgroundColor
        {
            get => _playerBackgroundColor;
            set => Set(ref _playerBackgroundColor, value);
        }

        public string PanelColor
        {
            get => _panelColor;
            set => Set(ref _panelColor, value);
        }

        public string ContentBoxColor
        {
            get => _contentBoxColor;
            set => Set(ref _contentBoxColor, value);
        }

        public string ButtonColor
        {
            get => _buttonColor;
            set => Set(ref _buttonColor, value);
        }

        public string ButtonHoverColor
        {
            get => _buttonHoverColor;
            set => Set(ref _buttonHoverColor, value);
        }

        public string ButtonSelectedColor
        {
            get => _buttonSelectedColor;
            set => Set(ref _buttonSelectedColor, value);
        }

        public string AccentColor
        {
            get => _accentColor;
            set => Set(ref _accentColor, value);
        }

        public string TextColor
        {
            get => _textColor;
            set => Set(ref _textColor, value);
        }

        public string SecondaryTextColor
        {
            get => _secondaryTextColor;
            set => Set(ref _secondaryTextColor, value);
        }

        public string BorderColor
        {
            get => _borderColor;
            set => Set(ref _borderColor, value);
        }

        public string SliderColor
        {
            get => _sliderColor;
            set => Set(ref _sliderColor, value);
        }

        public string MenuColor
        {
            get => _menuColor;
            set => Set(ref _menuColor, value);
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name. Setting
        /// ButtonColor from "#FF1B2A55" to "#FF000000" stores the new string and raises
        /// PropertyChanged with "ButtonColor"; assigning "#FF000000" again returns at the equality
        /// check with no event.
        /// </summary>
        private void Set(ref string field, string value, [CallerMemberName] string? propertyName = null)
        {
            // String == compares contents, so an equal but separately built string also counts as
            // unchanged.
            if (field == value)
                return;

            field = value;
            // The null-conditional call means a change with no subscribers just updates the field.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
