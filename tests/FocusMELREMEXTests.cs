/*
 * Runs FocusMELREMEX.exe under mono in a fresh temp folder and checks its output and log. It
 * should focus only the process whose id matches BelveDorID.log. Without that file it should print
 * nothing and write a log message. Parallel test runs are off for the whole assembly because the
 * launcher tests share ControlMgr's singleton and Program.m_AlleMex.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FocusMELREMEXTests
{
    // FocusMELREMEX.exe and its user32 stand-in, copied beside a native process named MELREMEX.
    private static string Lay()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        foreach (string name in new[] { "FocusMELREMEX.exe", "libuser32.so" })
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(dir, name));
        // /bin/sleep copied as MELREMEX.exe gives a real process that stays alive for as many
        // seconds as it is given.
        File.Copy("/bin/sleep", Path.Combine(dir, "MELREMEX.exe"));
        return dir;
    }

    private static string Run(string dir)
    {
        var info = new ProcessStartInfo("mono", Path.Combine(dir, "FocusMELREMEX.exe")) { UseShellExecute = false, RedirectStandardOutput = true };
        using (Process p = Process.Start(info))
        {
            // Reads stdout to its end before waiting, so a full pipe cannot stall the child
            // process.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }
    }

    [Fact]
    public void FocusesTheGameWhoseIdTheLauncherWrote()
    {
        string dir = Lay();
        using (Process game = Process.Start(new ProcessStartInfo(Path.Combine(dir, "MELREMEX.exe"), "30") { UseShellExecute = false }))
        {
            try
            {
                // An id off by one must not be focused; only the exact id leads to
                // SetForegroundWindow in the output.
                File.WriteAllText(Path.Combine(dir, "BelveDorID.log"), (game.Id + 1).ToString());
                Assert.DoesNotContain("SetForegroundWindow", Run(dir));
                File.WriteAllText(Path.Combine(dir, "BelveDorID.log"), game.Id.ToString());
                Assert.Contains("SetForegroundWindow", Run(dir));
                Assert.False(File.Exists(Path.Combine(dir, "FocusMELREMEX.log")));
            }
            finally
            {
                game.Kill();
            }
        }
    }

    [Fact]
    public void WithoutTheIdFileWritesItsLog()
    {
        string dir = Lay();
        Assert.Equal(string.Empty, Run(dir));
        Assert.Equal("ID is Empty!", File.ReadAllText(Path.Combine(dir, "FocusMELREMEX.log")));
    }
}
