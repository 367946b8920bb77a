using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

/// <summary>
/// A connected pair of serial-like devices from socat: the project's side opens A, the slave
/// stand-in opens B.
/// </summary>
public class PtyPair : IDisposable
{
    public readonly string A;
    public readonly string B;
    private readonly Process _socat;

    public PtyPair()
    {
        string dir = Path.Combine(Path.GetTempPath(), "excelogger-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        A = Path.Combine(dir, "A");
        B = Path.Combine(dir, "B");
        _socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + A + " pty,raw,echo=0,link=" + B) { UseShellExecute = false });
        for (int i = 0; i < 500 && !(File.Exists(A) && File.Exists(B)); i++)
            Thread.Sleep(10);
    }

    public void Dispose()
    {
        _socat.Kill();
        _socat.WaitForExit();
    }
}
