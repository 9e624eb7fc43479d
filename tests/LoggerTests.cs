/*
 * Exercises the logging library through its public calls: the console logger's level filter and
 * its split between output and error streams, the file logger's writing, disposal, rolling and
 * encoding switch, logger groups built with + and -, the exception-logging extension with its
 * OnException event, and method-name formatting. Recorder keeps calls in memory with a one-letter
 * level prefix, so the group and extension tests can compare exact lists. Each file test works in
 * its own random temp folder, and one test sets private fields by reflection to bring about a day
 * change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using SollaLia.Foundation.Loggers;
using Xunit;

public class LoggerTests
{
    /// <summary>
    /// Each override stores its message behind a level letter ("D ", "I ", "W ", "E "), and Dispose
    /// only raises a flag, so a group test can check both forwarding and disposal.
    /// </summary>
    private sealed class Recorder : LoggerBase, IDisposable
    {
        public readonly List<string> Lines = new List<string>();
        public bool Disposed;
        /// <summary>
        /// Level starts at Debug so that calls at every level these tests use are recorded.
        /// </summary>
        public Recorder() { Level = LogLevel.Debug; }
        public override void Debug(string message) { Lines.Add("D " + message); }
        public override void Info(string message) { Lines.Add("I " + message); }
        public override void Warn(string message) { Lines.Add("W " + message); }
        public override void Error(string message) { Lines.Add("E " + message); }
        public void Dispose() { Disposed = true; }
    }

    /// <summary>
    /// The GUID folder keeps each test's files apart; the folder is only named here, not created.
    /// </summary>
    private static string TempPath(string name)
    {
        return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), name);
    }

    /// <summary>
    /// Polls at most 300 times with 10 ms pauses, about three seconds, and returns quietly on
    /// timeout; the caller's assertions then report the failure.
    /// </summary>
    private static void WaitFor(Func<bool> condition)
    {
        for (int i = 0; i < 300 && !condition(); i++) Thread.Sleep(10);
    }

    [Fact]
    public void ConsoleLoggerFiltersByLevelAndSendsErrorsToStandardError()
    {
        // ConsoleLogger.Default is shared, so both console streams are redirected, and the finally
        // block restores them and sets Level back to Info, leaving later tests unaffected.
        TextWriter oldOut = Console.Out, oldError = Console.Error;
        var output = new StringWriter();
        var error = new StringWriter();
        Console.SetOut(output);
        Console.SetError(error);
        try
        {
            ConsoleLogger.Default.Level = LogLevel.Warn;
            ConsoleLogger.Default.Info("info line");
            ConsoleLogger.Default.Warn("warn {0}", 7);
            ConsoleLogger.Default.Error("error line");
            // Waits until the Error line reaches the redirected error writer, so the streams are
            // not swapped back before it is written.
            WaitFor(() => error.ToString().Contains("error line"));
        }
        finally
        {
            ConsoleLogger.Default.Level = LogLevel.Info;
            Console.SetOut(oldOut);
            Console.SetError(oldError);
        }
        // At Warn the Info line is dropped, Warn goes to standard output tagged [WARN] with its
        // argument filled in, and Error goes only to standard error tagged [EROR].
        Assert.Contains("[WARN]", output.ToString());
        Assert.Contains("warn 7", output.ToString());
        Assert.DoesNotContain("info line", output.ToString());
        Assert.DoesNotContain("error line", output.ToString());
        Assert.Contains("[EROR]", error.ToString());
    }

    [Fact]
    public void FileLoggerWritesLinesAndDisposeClosesTheFile()
    {
        string path = TempPath("app");
        // The logger writes to path + ".log"; at its default level, Info, the Debug line is
        // dropped.
        var logger = new FileLogger(path);
        logger.Info("first line");
        logger.Debug("dropped at Info");
        logger.Dispose();
        // A call after Dispose must neither throw nor reach the file.
        logger.Info("after dispose");
        string text = File.ReadAllText(path + ".log");
        Assert.Contains("[INFO]", text);
        Assert.Contains("- first line", text);
        Assert.DoesNotContain("dropped", text);
        Assert.DoesNotContain("after dispose", text);
        // Opening with FileShare.None succeeds only if the logger has released its handle.
        using (File.Open(path + ".log", FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
    }

    [Fact]
    public void FileLoggerRollsOnStartBySizeAndByDay()
    {
        string path = TempPath("app");
        // Rolled files are named base-yyyyMMdd-NN.log; because -00 already exists, rolling on
        // start must pick -01.
        string day = DateTime.Today.ToString("yyyyMMdd");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path + ".log", "previous run");
        File.WriteAllText(path + "-" + day + "-00.log", "taken");
        // With null encoding and true as the third argument, the constructor moves the existing
        // log aside before writing.
        var logger = new FileLogger(path, null, true);
        Assert.Equal("previous run", File.ReadAllText(path + "-" + day + "-01.log"));

        // Past 100 MB the file is rolled after the line that crossed it.
        logger.Dispose();
        // One byte past 100 MB, so the next line written crosses the limit.
        using (var stream = new FileStream(path + ".log", FileMode.Open)) stream.SetLength(100 * 1024 * 1024 + 1);
        logger = new FileLogger(path);
        logger.Info("crossing line");
        logger.Info("next line");
        logger.Dispose();
        // The crossing line ends up in -02, the next free number after -00 and -01, so that file
        // is longer than the padding plus the message, and the following line starts a fresh log.
        Assert.True(new FileInfo(path + "-" + day + "-02.log").Length > 100 * 1024 * 1024 + "crossing line".Length);
        Assert.DoesNotContain("crossing line", File.ReadAllText(path + ".log"));
        Assert.Contains("next line", File.ReadAllText(path + ".log"));

        // The first line of a new day moves the old day's file aside under that day's date.
        logger = new FileLogger(path);
        DateTime yesterday = DateTime.Today.AddDays(-1);
        // Setting the private day fields to yesterday and today makes the next write see a day
        // boundary; if the field names change, GetField returns null and the call throws.
        typeof(FileLogger).GetField("_today", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(logger, yesterday);
        typeof(FileLogger).GetField("_nextDay", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(logger, DateTime.Today);
        logger.Info("new day");
        logger.Dispose();
        // The old file, holding "next line", is renamed with yesterday's date and counter 00, and
        // "new day" goes into a fresh log.
        Assert.Contains("next line", File.ReadAllText(path + "-" + yesterday.ToString("yyyyMMdd") + "-00.log"));
        Assert.Contains("new day", File.ReadAllText(path + ".log"));
        Directory.Delete(Path.GetDirectoryName(path), true);
    }

    [Fact]
    public void FileLoggerReopensWithTheNewEncoding()
    {
        string path = TempPath("enc");
        var logger = new FileLogger(path, Encoding.UTF8);
        logger.Info("ascii");
        logger.Encoding = Encoding.Unicode;
        logger.Info("wide");
        logger.Dispose();
        byte[] bytes = File.ReadAllBytes(path + ".log");
        // Skips through the first newline byte, which ends the UTF-8 line, and decodes the rest as
        // UTF-16, where "wide" must be found.
        string raw = Encoding.Unicode.GetString(bytes.Skip(Array.IndexOf(bytes, (byte)'\n') + 1).ToArray());
        Assert.Contains("- wide", raw);
        Assert.Contains("- ascii", Encoding.UTF8.GetString(bytes));
    }

    [Fact]
    public void GroupPassesEveryCallToItsMembers()
    {
        var a = new Recorder();
        var b = new Recorder();
        // The group passes every call to a and b, and format arguments are filled in first, so ("d
        // {0}", 1) arrives as "d 1".
        LoggerBase group = a + b + LoggerBase.NullLogger;
        group.Debug("d {0}", 1);
        group.Info("i");
        group.Warn("w {0}", 2);
        group.Error("e");
        (group - a).Debug("only b");
        // Setting Level on the group and disposing it must reach each member.
        group.Level = LogLevel.Error;
        ((IDisposable)group).Dispose();

        Assert.Equal(new[] { "D d 1", "I i", "W w 2", "E e" }, a.Lines);
        Assert.Equal(new[] { "D d 1", "I i", "W w 2", "E e", "D only b" }, b.Lines);
        Assert.Equal(LogLevel.Error, a.Level);
        Assert.Equal(LogLevel.Error, b.Level);
        Assert.True(a.Disposed && b.Disposed);
    }

    [Fact]
    public void GroupOperatorsFlattenDeduplicateAndCollapse()
    {
        var a = new Recorder();
        var b = new Recorder();
        // Nested groups flatten and duplicates merge, so a hears "once" a single time although it
        // was added three times.
        LoggerBase group = (a + b) + (a + a);
        group.Info("once");
        Assert.Equal(new[] { "I once" }, a.Lines);
        // The test expects a - a to give back a itself, removing every member to give NullLogger,
        // and adding null to NullLogger to leave it unchanged.
        Assert.Same(a, a - a);
        Assert.Same(LoggerBase.NullLogger, group - (b + a));
        Assert.Same(LoggerBase.NullLogger, LoggerBase.NullLogger + null);
        // An out-of-range level value reads back as Off.
        a.Level = (LogLevel)99;
        Assert.Equal(LogLevel.Off, a.Level);
    }

    [Fact]
    public void FuncExceptionLogsTheInnermostExceptionAndRaisesOnException()
    {
        var logger = new Recorder();
        // The wrapped exception carries ParamName "index", ActualValue 42 and message "too far";
        // the outer wrapper shows that only the innermost one is logged.
        var inner = new ArgumentOutOfRangeException("index", 42, "too far");
        string seenMessage = null;
        Exception seen = null;
        Action<string, Exception> handler = (m, e) => { seenMessage = m; seen = e; };
        Action<string, Exception> thrower = (m, e) => { throw new InvalidOperationException("handler broke"); };
        LoggerExtension.OnException += handler;
        try
        {
            logger.FuncException("loading", new Exception("outer", inner));
            // A second handler that throws must not escape FuncException; its message is logged as
            // another Error line.
            LoggerExtension.OnException += thrower;
            logger.FuncException(new IOException("disk"));
        }
        finally
        {
            // OnException is static, so both handlers are removed even if a call fails, keeping
            // them out of other tests.
            LoggerExtension.OnException -= handler;
            LoggerExtension.OnException -= thrower;
        }
        Assert.StartsWith("E loading An exception occurs", logger.Lines[0]);
        Assert.Contains("System.ArgumentOutOfRangeException, too far", logger.Lines[0]);
        Assert.Contains("ArgumentOutOfRangeException Value : 42", logger.Lines[0]);
        Assert.DoesNotContain("outer", logger.Lines[0]);
        // The overload without a context string passes an empty message to the handler.
        Assert.Equal("", seenMessage);
        Assert.IsType<IOException>(seen);
        Assert.Contains("System.IO.IOException, disk", logger.Lines[1]);
        Assert.StartsWith("E handler broke", logger.Lines[2]);
    }

    [Fact]
    public void GetMethodNameStripsFolderAndCsEnding()
    {
        // A folder and a .cs ending are stripped while other endings stay, and a null file leaves
        // the class part empty.
        Assert.Equal("[Player.Move]", LoggerHelper.GetMethodName("C:/Game/Player.cs", "Move"));
        Assert.Equal("[Tool.txt.Run]", LoggerHelper.GetMethodName(@"C:\src\Tool.txt", "Run"));
        Assert.Equal("[.Run]", LoggerHelper.GetMethodName(null, "Run"));
    }
}
