/*
 * Appends log lines to a text file and rotates that file by day and by size. Each log call packs
 * its data into a pooled LogObject and queues it on a private Scheduler; outside the constructor,
 * every file operation (write, roll, recreate, flush, close) runs as an action queued there.
 * Before each write, WriteLine checks the date and may roll the old file to
 * FileName-yyyyMMdd-NN.log. It then writes through a byte-counting stream and rolls again once the
 * count passes 100 MB. The first write after a flush arms a one-second timer whose callback queues
 * a flush, and Dispose detaches the scheduler so that later calls are dropped.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using SollaLia.Foundation.Concurrency;
using SollaLia.Foundation.Utilities;

namespace SollaLia.Foundation.Loggers
{
    /// <summary>
    /// 文件日志
    /// 
    /// 轮转方式
    /// 1. 按天轮转
    /// 2. 按文件大小轮转
    /// 
    /// 写日志流程：
    /// 1. 先判断当前时间是否需要轮转
    ///     1.1 需要轮转
    ///     1.2 重新创建文件
    /// 2. 直接写日志(写入带写入统计的流)
    /// 3. 判断文件大小是否需要轮转 
    ///     3.1 需要轮转
    ///     3.2 重新创建文件
    /// </summary>
    public sealed class FileLogger : LoggerBase, IDisposable
    {
        /// <summary>
        /// 文件最大大小,当前设置最大的单文件为100MB
        /// </summary>
        private const int _maxFileSize = 100 * 1024 * 1024;

        /// <summary>
        /// 保留的文件数量,当前设置最大保存100个
        /// </summary>
        private const int _maxFileCount = 100;

        /// <summary>
        /// 日志操作调度器,通过此操作来保证线程安全
        /// </summary>
        private Scheduler _scheduler = new Scheduler(nameof(FileLogger));

        /// <summary>
        /// 编码方式
        /// </summary>
        private Encoding _encoding = Encoding.Default;

        /// <summary>
        /// 标记对象,用来锁定Dispose方法
        /// </summary>
        private ConcurrentBoolIndicator _indicator = new ConcurrentBoolIndicator();

        /// <summary>
        /// 日志路径
        /// </summary>
        private string _path;

        /// <summary>
        /// 当前日期
        /// </summary>
        private DateTime _today;

        /// <summary>
        /// 下一次按天轮转的时间
        /// </summary>
        private DateTime _nextDay;

        /// <summary>
        /// 文件流
        /// </summary>
        private FileStream _fileStream;

        /// <summary>
        /// 文本输出
        /// </summary>
        private TextWriter _output;

        /// <summary>
        /// 带写入统计的流
        /// </summary>
        private WriteCountingStream _countingStreamWrapper;

        /// <summary>
        /// 当天轮转次数
        /// </summary>
        private int _rollingCount;

        /// <summary>
        /// 时区偏移文本
        /// </summary>
        private string _offset;

        /// <summary>
        /// 是否已调度冲刷
        /// </summary>
        private bool _needFlush;

        /// <summary>
        /// 文件名附加序号
        /// </summary>
        private int _extraIndex;

        /// <summary>
        /// 编码方式,修改后重建文件
        /// </summary>
        public Encoding Encoding
        {
            get { return _encoding; }
            set
            {
                if (_encoding != value)
                {
                    _encoding = value;
                    // The writer is swapped through the scheduler, so lines queued earlier are
                    // written by the old writer and later ones by the writer RecreateFile reopens
                    // with the new encoding.
                    _scheduler?.Enqueue(RecreateFile);
                }
            }
        }

        /// <summary>
        /// 不带扩展名的文件名
        /// </summary>
        public string FileName
        {
            // The suffix appears only once _extraIndex is positive; e.g. path logs/App with
            // _extraIndex 3 gives logs/App.03, and the file opened is logs/App.03.log. _extraIndex
            // moves up when file creation or rolling fails.
            get { return _path + (_extraIndex > 0 ? string.Format(".{0:D2}", _extraIndex) : string.Empty); }
        }

        #region Constructors

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public FileLogger() : this(Path.Combine("logs", Assembly.GetEntryAssembly() != null
            ? Assembly.GetEntryAssembly().GetName().Name
            : "Application"), null, false)
        {
        }

        /// <summary>
        /// 带参数的构造函数
        /// </summary>
        /// <param name="encoding">文本编码</param>
        /// <param name="alwaysNewfile">是否为新文件</param>
        public FileLogger(Encoding encoding, bool alwaysNewfile) : this(Path.Combine("logs",
            Assembly.GetEntryAssembly() != null ? Assembly.GetEntryAssembly().GetName().Name : "Application"), encoding,
            alwaysNewfile)
        {
            // nop
        }

        /// <summary>
        /// 带参数的构造函数
        /// </summary>
        /// <param name="path">日志路径</param>
        /// <param name="encoding">文本编码</param>
        /// <param name="alwaysNewfile">是否为新文件</param>
        public FileLogger(string path, Encoding encoding = null, bool alwaysNewfile = false)
        {
            try
            {
                _encoding = encoding ?? Encoding.Default;

                _path = path;
                // Only the directory part is created; a bare name such as App has no directory and
                // is opened relative to the working directory.
                var dirpath = Path.GetDirectoryName(_path);
                if (!string.IsNullOrEmpty(dirpath) && !Directory.Exists(dirpath))
                {
                    Directory.CreateDirectory(dirpath);
                }

                var offset = TimeZoneInfo.Local.BaseUtcOffset;
                // The custom hh format prints the hour magnitude without a sign, so the sign is
                // added by hand: +8 h gives (UTC+08) and -5 h gives (UTC-05). Minutes are not
                // shown, and the base offset excludes daylight saving.
                _offset = offset >= TimeSpan.Zero ? $"(UTC+{offset:hh})" : $"(UTC-{offset:hh})";
                _today = DateTime.Today;
                // _nextDay is the midnight after today; WriteLine compares each line's time
                // against it to decide on a daily roll.
                _nextDay = _today.AddDays(1);
                if (alwaysNewfile)
                {
                    //将已有的Application.log轮转为Application-yyyyMMdd-00.log
                    Rolling();
                }

                //创建Application.log
                CreateFile();
            }
            catch (Exception ex)
            {
                ConsoleLogger.Default.FuncException(ex);
                // On any setup failure, logging is switched off, so every level check in the log
                // methods fails and nothing is queued.
                Level = LogLevel.Off;
            }
        }

        #endregion

        public void Dispose()
        {
            //保证Dispose安全
            if (!_indicator.CheckAndToggle())
            {
                // CloseFile is queued before the scheduler is disposed, so it comes after writes
                // already queued. Clearing the field first makes the ?. calls in the log methods,
                // the Encoding setter and ScheduleFlush skip from then on.
                var disposeScheduler = _scheduler;
                _scheduler = null;
                disposeScheduler.Enqueue(CloseFile);
                disposeScheduler.Dispose();
            }
        }

        public override void Debug(string message)
        {
            if (Level >= LogLevel.Debug)
            {
                var logObj = ObjectPool.Spawn<LogObject>();
                // Binds this logger's WriteLine to the pooled object, whose WriteMessage calls it
                // on the scheduler.
                logObj.WriteLine = WriteLine;
                logObj.Message = message;
                logObj.Level = "DBUG";
                logObj.ThreadId = Thread.CurrentThread.ManagedThreadId;
                // The time is taken at the call, so the day-roll decision in WriteLine uses when
                // the message was logged, not when the queued write runs.
                logObj.LogTime = TimeX.Now;
                // After Dispose, _scheduler is null and the message is dropped.
                _scheduler?.Enqueue(logObj.WriteMessage);
            }
        }

        public override void Info(string message)
        {
            if (Level >= LogLevel.Info)
            {
                var logObj = ObjectPool.Spawn<LogObject>();
                logObj.WriteLine = WriteLine;
                logObj.Message = message;
                logObj.Level = "INFO";
                logObj.ThreadId = Thread.CurrentThread.ManagedThreadId;
                logObj.LogTime = TimeX.Now;
                _scheduler?.Enqueue(logObj.WriteMessage);
            }
        }

        public override void Warn(string message)
        {
            if (Level >= LogLevel.Warn)
            {
                var logObj = ObjectPool.Spawn<LogObject>();
                logObj.WriteLine = WriteLine;
                logObj.Message = message;
                logObj.Level = "WARN";
                logObj.ThreadId = Thread.CurrentThread.ManagedThreadId;
                logObj.LogTime = TimeX.Now;
                _scheduler?.Enqueue(logObj.WriteMessage);
            }
        }

        public override void Error(string message)
        {
            if (Level >= LogLevel.Error)
            {
                var logObj = ObjectPool.Spawn<LogObject>();
                logObj.WriteLine = WriteLine;
                logObj.Message = message;
                logObj.Level = "EROR";
                logObj.ThreadId = Thread.CurrentThread.ManagedThreadId;
                logObj.LogTime = TimeX.Now;
                // Unlike ConsoleLogger, errors go to the same file as every other level.
                _scheduler?.Enqueue(logObj.WriteMessage);
            }
        }

        /// <summary>
        /// 强制重建文件
        /// </summary>
        private void RecreateFile()
        {
            try
            {
                // Closing first releases the handle. CreateFile then reopens FileName in append
                // mode, so existing content is kept and only the writer, e.g. its encoding,
                // changes.
                CloseFile();
                CreateFile();
            }
            catch (Exception ex)
            {
                ConsoleLogger.Default.FuncException(ex);
            }
        }

        /// <summary>
        /// 关闭文件
        /// </summary>
        private void CloseFile()
        {
            try
            {
                // The writer is closed first: closing it pushes its buffered text through the
                // counting wrapper and closes the streams beneath it, and the later Close calls
                // then find those streams already closed.
                if (_output != null) _output.Close();
                if (_countingStreamWrapper != null) _countingStreamWrapper.Close();
                if (_fileStream != null) _fileStream.Close();
            }
            catch (Exception ex)
            {
                ConsoleLogger.Default.FuncException(ex);
            }
            finally
            {
                // Nulling in finally, even after a failed close, tells WriteLine (through its
                // _output check) and the next CreateFile that no file is open.
                _countingStreamWrapper = null;
                _output = null;
                _fileStream = null;
            }
        }

        /// <summary>
        /// 创建文件
        /// </summary>
        private void CreateFile()
        {
            // Makes up to 10 attempts. The loop's ++_extraIndex runs on continue but not on break,
            // so each failed attempt moves on to the next name (App.log, App.01.log, App.02.log
            // ...) while a success keeps the current one. After ten failures all three fields stay
            // null and WriteLine skips writing.
            for (int i = 0; i < 10; ++i, ++_extraIndex)
            {
                try
                {
                    // Append keeps existing content, and FileShare.Read lets other processes read
                    // the file while this handle is open.
                    _fileStream = new FileStream(FileName + ".log", FileMode.Append, FileAccess.Write, FileShare.Read);
                    // The wrapper starts its count at the file's current length, so a reopened
                    // file keeps counting toward the 100 MB limit.
                    _countingStreamWrapper = new WriteCountingStream(_fileStream);
                    _output = new StreamWriter(_countingStreamWrapper, _encoding);
                }
                catch (Exception ex)
                {
                    ConsoleLogger.Default.FuncException(ex);
                    // Clears whichever of the three objects were already built before the failure,
                    // so a half-built set is never used.
                    CloseFile();
                    //只有出现异常才需要等待1s再次创建文件
                    Thread.Sleep(1000);
                    continue;
                }

                break;
            }
        }

        /// <summary>
        /// 写入一行日志
        /// </summary>
        /// <param name="message"></param>
        /// <param name="level"></param>
        /// <param name="threadId"></param>
        /// <param name="logTime"></param>
        private void WriteLine(string message, string level, int threadId, DateTime logTime)
        {
            try
            {
                // Daily roll: with _today at midnight of day D, _nextDay is midnight of D+1. The
                // first line stamped at or after that closes the file and renames it with D's date
                // (Rolling still sees the old _today). It then advances both dates, resets the
                // per-day counter and opens a new file.
                if (logTime >= _nextDay)
                {
                    CloseFile();
                    Rolling();

                    _today = DateTime.Today;
                    _nextDay = _today.AddDays(1);

                    _rollingCount = 0;
                    CreateFile();
                }

                if (_output != null)
                {
                    _output.WriteLine($"[{logTime:yyyy-MM-dd HH:mm:ss.fff} {_offset}]" +
                                      $" [{level}] [{threadId:D4}] - {message}");
                    // Checked after the write, so the line that crosses the limit stays in the old
                    // file. CountedLength rises only when the StreamWriter pushes bytes into the
                    // wrapper, so text still in the writer's buffer is not yet counted. The limit
                    // is 104,857,600 bytes.
                    if (_countingStreamWrapper.CountedLength > _maxFileSize)
                    {
                        CloseFile();
                        // A size roll keeps _today and _rollingCount, so several rolls in one day
                        // get NN values of 00, 01, 02 and so on.
                        Rolling();
                        CreateFile();
                    }

                    // Only the first write after a flush arms the timer; later writes within that
                    // second are covered by the same flush.
                    if (!_needFlush)
                    {
                        _needFlush = true;
                        AccurateTimer.Schedule(ScheduleFlush, 1000); //1秒冲刷缓冲区一次
                    }
                }
            }
            catch (Exception ex)
            {
                ConsoleLogger.Default.FuncException(ex);
            }
        }

        /// <summary>
        /// 执行轮转
        /// </summary>
        private void Rolling()
        {
            //按当前天数滚动
            try
            {
                // Renames the live file to FileName-yyyyMMdd-NN.log, using _today and the next NN
                // from _rollingCount; if the file is missing there is nothing to roll.
                var file = new FileInfo(FileName + ".log");
                if (file.Exists)
                {
                    // At the cap of 100 files per day, -00 is deleted, -01 through -99 each shift
                    // down by one, and _rollingCount is set to 99, so the incoming file becomes
                    // -99 and the oldest is lost.
                    if (_rollingCount >= _maxFileCount)
                    {
                        File.Delete(string.Format("{0}-{1:yyyyMMdd}-{2:D2}.log", FileName, _today, 0));

                        for (var i = 1; i < _maxFileCount; ++i)
                        {
                            var destFile = new FileInfo(string.Format("{0}-{1:yyyyMMdd}-{2:D2}.log", FileName, _today, i));
                            destFile.MoveTo(string.Format("{0}-{1:yyyyMMdd}-{2:D2}.log", FileName, _today, i - 1));
                        }

                        _rollingCount = _maxFileCount - 1;
                    }

                    var filename = string.Format("{0}-{1:yyyyMMdd}-{2:D2}.log", FileName, _today, _rollingCount);
                    ++_rollingCount;
                    // Skips names already on disk, e.g. from an earlier run the same day: with
                    // _rollingCount at 0 and -00 and -01 present, the file becomes -02 and
                    // _rollingCount ends at 3.
                    while (File.Exists(filename))
                    {
                        filename = string.Format("{0}-{1:yyyyMMdd}-{2:D2}.log", FileName, _today, _rollingCount);
                        ++_rollingCount;
                    }

                    // Waits one second, once, if another handle still holds the file, then moves
                    // it anyway; a failing move lands in the catch.
                    if (IsFileLocked())
                    {
                        Thread.Sleep(1000); //等待1s钟刷新日志
                    }

                    file.MoveTo(filename);
                }
            }
            catch (Exception ex)
            {
                ConsoleLogger.Default.FuncException(ex);
                // If the live file could not be renamed, bumping _extraIndex makes the following
                // CreateFile open a different name instead of appending to the file that was not
                // rolled.
                ++_extraIndex;
            }
        }

        /// <summary>
        /// 检查文件是否被锁住
        /// </summary>
        /// <returns></returns>
        private bool IsFileLocked()
        {
            try
            {
                // Opening for ReadWrite while sharing only Delete fails whenever any other handle
                // is open on the file, such as another process reading it; this runs after
                // CloseFile, so the logger's own handle is not counted. The stream is released at
                // once.
                using (new FileStream(FileName + ".log", FileMode.Open, FileAccess.ReadWrite, FileShare.Delete))
                {
                    return false;
                }
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// 执行冲刷
        /// </summary>
        private void Flush()
        {
            try
            {
                // The writer is flushed into the wrapper, then the FileStream's buffer is flushed;
                // only on success is _needFlush cleared, so the next write arms a new timer.
                if (_output != null) _output.Flush();
                if (_fileStream != null) _fileStream.Flush(); //保证文件流刷新文件
                _needFlush = false;
            }
            catch (Exception ex)
            {
                ConsoleLogger.Default.FuncException(ex);
            }
        }

        /// <summary>
        /// 调度一个冲刷命令
        /// </summary>
        private void ScheduleFlush()
        {
            // Runs as the timer callback and only queues Flush, so the flush is ordered with
            // writes and file swaps on the scheduler; after Dispose it does nothing.
            _scheduler?.Enqueue(Flush);
        }

        private class LogObject
        {
            public string Message;
            public string Level;
            public int ThreadId;
            public DateTime LogTime;
            public Action<string, string, int, DateTime> WriteLine;

            public void WriteMessage()
            {
                WriteLine(Message, Level, ThreadId, LogTime);
                // Cleared before despawning so the pooled object no longer refers to this logger.
                WriteLine = null;
                ObjectPool.Despawn(this);
            }
        }

        /// <summary>
        /// 带写入统计的流
        /// </summary>
        private sealed class WriteCountingStream : Stream
        {
            /// <summary>
            /// 内部流
            /// </summary>
            private readonly Stream _stream;

            /// <summary>
            /// 构造带写入统计的流
            /// </summary>
            /// <param name="stream"></param>
            /// <exception cref="ArgumentNullException"></exception>
            public WriteCountingStream(Stream stream)
            {
                _stream = stream ?? throw new ArgumentNullException(nameof(stream));
                CountedLength = stream.Length;
            }

            /// <summary>
            /// 统计数量
            /// </summary>
            public long CountedLength { get; private set; }

            /// <summary>
            /// 重写写入
            /// </summary>
            /// <param name="buffer"></param>
            /// <param name="offset"></param>
            /// <param name="count"></param>
            public override void Write(byte[] buffer, int offset, int count)
            {
                _stream.Write(buffer, offset, count);
                // Counts only bytes passed through this wrapper's Write; writes made straight to
                // the inner stream are not counted.
                CountedLength += count;
            }

            /// <summary>
            /// 冲刷缓冲区
            /// </summary>
            public override void Flush()
            {
                _stream.Flush();
            }

            /// <summary>
            /// 是否能读
            /// </summary>
            public override bool CanRead
            {
                // This wrapper is write-only: reading, seeking, setting the position and setting
                // the length all throw.
                get { return false; }
            }

            /// <summary>
            /// 是否能定位
            /// </summary>
            public override bool CanSeek
            {
                // StreamWriter reads CanSeek and Position to skip the encoding preamble on a
                // non-empty file, which is why both delegate to the inner stream while the
                // Position setter throws.
                get { return _stream.CanSeek; }
            }

            public override bool CanWrite
            {
                get { return true; }
            }

            public override long Length
            {
                get { return _stream.Length; }
            }

            public override long Position
            {
                get { return _stream.Position; }
                set { throw new NotSupportedException(); }
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new InvalidOperationException("Seek operations are not available through `WriteCountingStream`.");
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Disposing the wrapper disposes the file stream too, which is how closing the
                    // writer closes the whole chain.
                    _stream.Dispose();
                }

                base.Dispose(disposing);
            }
        }
    }
}
