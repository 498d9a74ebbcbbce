namespace MediaPlayer.Tests;

/// <summary>
/// A folder under the system temp path that each test writes its files into, removed afterwards.
/// </summary>
public sealed class TempFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("mediaplayer-tests-").FullName;

    public string File(string name) => System.IO.Path.Combine(Path, name);

    public void Dispose() => Directory.Delete(Path, recursive: true);
}
