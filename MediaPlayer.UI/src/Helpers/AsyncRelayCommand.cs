using System.Windows.Input;

namespace MediaPlayer.Helpers;

/// <summary>
/// A command that starts an asynchronous delegate with the command parameter and awaits it.
/// </summary>
public sealed class AsyncRelayCommand : ICommand
{
    private readonly Func<object?, Task> _execute;

    public AsyncRelayCommand(Func<object?, Task> execute)
    {
        _execute = execute;
    }

    public event EventHandler? CanExecuteChanged
    {
        add { }
        remove { }
    }

    public bool CanExecute(object? parameter) => true;

    public async void Execute(object? parameter) => await _execute(parameter);
}
