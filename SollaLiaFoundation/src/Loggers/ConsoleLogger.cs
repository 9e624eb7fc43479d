/*
 * Writes colored, timestamped log lines to the console. Each Debug, Info, Warn or Error call that
 * passes the level check fills a pooled LogObject with the message, a four-letter tag, the
 * caller's managed thread id and TimeX.Now. It then queues one of that object's write methods on a
 * private Scheduler, so the console write is deferred to the scheduler rather than done inside the
 * call. Warn and the levels below it go to standard output, while Error goes to standard error,
 * and each object returns itself to ObjectPool once written.
 */
using System;
using SollaLia.Foundation.Utilities;

namespace SollaLia.Foundation.Loggers
{
    public sealed class ConsoleLogger : LoggerBase
    {
        /// <summary>
        /// Read once when the type initializes, so this is the console color at that moment; every
        /// write restores this color afterward, not whatever color was set just before the write.
        /// </summary>
        private static readonly ConsoleColor _defaultFgColor = Console.ForegroundColor;

        /// <summary>
        /// Private, so the instance exposed as Default is the only one; the captured color serves
        /// as the plain color for the two lowest levels.
        /// </summary>
        private ConsoleLogger()
        {
            DebugColor = _defaultFgColor;
            InfoColor = _defaultFgColor;
            WarnColor = ConsoleColor.Yellow;
            ErrorColor = ConsoleColor.Red;
        }

        public ConsoleColor DebugColor { get; set; }
        public ConsoleColor InfoColor { get; set; }
        public ConsoleColor WarnColor { get; set; }
        public ConsoleColor ErrorColor { get; set; }

        public static LoggerBase Default { get; } = new ConsoleLogger();

        private readonly Scheduler _scheduler = new Scheduler(nameof(ConsoleLogger));

        public override void Debug(string message)
        {
            if (Level >= LogLevel.Debug)
            {
                var logObj = ObjectPool.Spawn<LogObject>();
                logObj.Color = DebugColor;
                logObj.Message = message;
                logObj.Level = "DBUG";
                // Taken at call time, not when the queued write runs, so the line names the thread
                // that logged it; it is printed zero-padded to four digits, e.g. 7 becomes 0007.
                logObj.ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                logObj.LogTime = TimeX.Now;
                _scheduler.Enqueue(logObj.Output);
            }
        }

        public override void Info(string message)
        {
            if (Level >= LogLevel.Info)
            {
                var logObj = ObjectPool.Spawn<LogObject>();
                logObj.Color = InfoColor;
                logObj.Message = message;
                logObj.Level = "INFO";
                logObj.ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                logObj.LogTime = TimeX.Now;
                _scheduler.Enqueue(logObj.Output);
            }
        }

        public override void Warn(string message)
        {
            if (Level >= LogLevel.Warn)
            {
                var logObj = ObjectPool.Spawn<LogObject>();
                logObj.Color = WarnColor;
                logObj.Message = message;
                logObj.Level = "WARN";
                logObj.ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                logObj.LogTime = TimeX.Now;
                _scheduler.Enqueue(logObj.Output);
            }
        }

        public override void Error(string message)
        {
            if (Level >= LogLevel.Error)
            {
                var logObj = ObjectPool.Spawn<LogObject>();
                logObj.Color = ErrorColor;
                logObj.Message = message;
                logObj.Level = "EROR";
                logObj.ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                logObj.LogTime = TimeX.Now;
                // Queues Error rather than Output, so this level alone goes to Console.Error.
                _scheduler.Enqueue(logObj.Error);
            }
        }

        private class LogObject
        {
            public string Message;
            public string Level;
            public int ThreadId;
            public DateTime LogTime;
            public ConsoleColor Color;

            public void Output()
            {
                // The color change, the write and the reset all happen inside one queued action,
                // so the color applies to this single line only.
                Console.ForegroundColor = Color;
                Console.Out.WriteLine($"[{LogTime:yyyy-MM-dd HH:mm:ss.fff}] [{Level}] [{ThreadId:D4}] - {Message}");
                Console.ForegroundColor = _defaultFgColor;
                // Despawned last because the pool may hand the object to another call after this,
                // so no field may be read past this point.
                ObjectPool.Despawn(this);
            }

            public void Error()
            {
                Console.ForegroundColor = Color;
                Console.Error.WriteLine($"[{LogTime:yyyy-MM-dd HH:mm:ss.fff}] [{Level}] [{ThreadId:D4}] - {Message}");
                Console.ForegroundColor = _defaultFgColor;
                ObjectPool.Despawn(this);
            }
        }
    }
}
