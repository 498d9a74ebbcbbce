using System.Windows;

namespace MediaPlayer.UI;

/// <summary>
/// Asks for one line of text; Value holds it after OK.
/// </summary>
public partial class InputDialog : Window
{
    public InputDialog(string title, string prompt)
    {
        InitializeComponent();
        Title = title;
        PromptText.Text = prompt;
        Owner = Application.Current?.MainWindow;
        Loaded += (_, _) => ValueBox.Focus();
    }

    public string Value => ValueBox.Text;

    private void OkClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
