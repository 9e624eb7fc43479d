/*
 * Provides a do-nothing logger base whose virtual Debug, Info, Warn and Error methods subclasses
 * override, plus + and - operators that merge loggers into a private fan-out container or take
 * them back out. A merged logger forwards every call and every Level change to each member, and
 * disposes the members that implement IDisposable. The nested Scheduler lets subclasses push work
 * onto one queue shared by all scheduler instances. A single thread-pool worker, started once per
 * AppDomain, drains that queue in order. Dispose waits until the worker reaches the scheduler's
 * own marker task.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SollaLia.Foundation.Concurrency;


namespace SollaLia.Foundation.Loggers
{
    public class LoggerBase
    {
        /// <summary>
        /// Shared no-op instance: + and - return it instead of an empty container, and AddLogger
        /// skips it, so it never ends up inside one.
        /// </summary>
        public static readonly LoggerBase NullLogger = new LoggerBase();

        /// <summary>
        /// Log level
        /// </summary>
        public virtual LogLevel Level
        {
            // The backing field is volatile, so a level set on one thread is seen by loggers
            // writing on other threads; LoggerContainer reads this same field.
            get { return _level; }
            set
            {
                // Anything at or below Off, or above Debug, such as a cast like (LogLevel)99, is
                // stored as Off rather than kept as an unknown level.
                if (value <= LogLevel.Off || value > LogLevel.Debug) _level = LogLevel.Off;
                else
                    _level = value;
            }
        }

        /// <summary>
        /// Log level
        /// </summary>
        private volatile LogLevel _level = LogLevel.Info;

        /// <summary>
        /// Protected, so instances come only from subclasses and NullLogger; a bare instance
        /// ignores every message.
        /// </summary>
        protected LoggerBase()
        {
        }

        /// <summary>
        /// Debug
        /// </summary>
        /// <param name="message"></param>
        [Conditional("DEBUG")]
        public virtual void Debug(string message)
        {
        }

        /// <summary>
        /// Debug
        /// </summary>
        /// <param name="formatMessage"></param>
        /// <param name="formatArgs"></param>
        [Conditional("DEBUG")]
        public virtual void Debug(string formatMessage, params object[] formatArgs)
        {
            // Formats first, then routes the result through the single-string overload that
            // subclasses override. string.Format throws on a null format or on a placeholder index
            // beyond formatArgs. On builds without DEBUG, call sites of both Debug overloads are
            // removed.
            Debug(string.Format(formatMessage, formatArgs));
        }

        /// <summary>
        /// Info
        /// </summary>
        /// <param name="message"></param>
        public virtual void Info(string message)
        {
        }

        /// <summary>
        /// Info
        /// </summary>
        /// <param name="formatMessage"></param>
        /// <param name="formatArgs"></param>
        public virtual void Info(string formatMessage, params object[] formatArgs)
        {
            // Formatting happens even when the target is a no-op such as NullLogger, because the
            // base Info(string) discards the result.
            Info(string.Format(formatMessage, formatArgs));
        }

        /// <summary>
        /// Warn
        /// </summary>
        /// <param name="message"></param>
        public virtual void Warn(string message)
        {
        }

        /// <summary>
        /// Warn
        /// </summary>
        /// <param name="formatMessage"></param>
        /// <param name="formatArgs"></param>
        public virtual void Warn(string formatMessage, params object[] formatArgs)
        {
            Warn(string.Format(formatMessage, formatArgs));
        }

        /// <summary>
        /// Error
        /// </summary>
        /// <param name="message"></param>
        public virtual void Error(string message)
        {
        }

        /// <summary>
        /// Error
        /// </summary>
        /// <param name="formatMessage"></param>
        /// <param name="formatArgs"></param>
        public virtual void Error(string formatMessage, params object[] formatArgs)
        {
            // All four formatted overloads follow this pattern, so a subclass needs to override
            // only the string overloads to handle both forms.
            Error(string.Format(formatMessage, formatArgs));
        }

        /// <summary>
        /// Merges two loggers into one container holding the distinct members of both, leaving out
        /// null and NullLogger; containers are flattened, so nesting never builds up. Example: (a +
        /// b) + a gives a container of a and b, a + null gives a container of just a, and null +
        /// NullLogger gives NullLogger. The new container starts at the default Info level and does
        /// not copy its members' levels.
        /// </summary>
        public static LoggerBase operator +(LoggerBase logger1, LoggerBase logger2)
        {
            HashSet<LoggerBase> hashSet = new HashSet<LoggerBase>();
            AddLogger(hashSet, logger1);
            AddLogger(hashSet, logger2);
            return hashSet.Count > 0 ? new LoggerContainer(hashSet) : NullLogger;
        }


        /// <summary>
        /// Removes logger2 from a container on the left, or every member of logger2 when it is
        /// itself a container, and returns a new container, or NullLogger once nothing remains.
        /// Example: (a + b + c) - (a + b) gives a container of c. A non-container left operand is
        /// returned unchanged, whatever logger2 is.
        /// </summary>
        public static LoggerBase operator -(LoggerBase logger1, LoggerBase logger2)
        {
            var loggerContainer1 = logger1 as LoggerContainer;
            if (loggerContainer1 != null)
            {
                var hashSet = new HashSet<LoggerBase>(loggerContainer1.Loggers);
                var loggerContainer2 = logger2 as LoggerContainer;
                if (loggerContainer2 != null)
                {
                    hashSet.RemoveWhere((LoggerBase logger) => loggerContainer2.Loggers.Contains(logger));
                }
                else
                {
                    hashSet.Remove(logger2);
                }

                return hashSet.Count > 0 ? new LoggerContainer(hashSet) : NullLogger;
            }
            else
            {
                return logger1;
            }
        }

        /// <summary>
        /// Flattens one operand into the set: a container contributes its members, while null and
        /// NullLogger contribute nothing.
        /// </summary>
        private static void AddLogger(HashSet<LoggerBase> hashSet, LoggerBase logger)
        {
            var loggerContainer = logger as LoggerContainer;
            if (loggerContainer != null)
            {
                hashSet.UnionWith(loggerContainer.Loggers);
            }
            else if (logger != null && logger != NullLogger)
            {
                hashSet.Add(logger);
            }
        }

        /// <summary>
        /// Fan-out logger built only by the operators; its list never holds containers, null or
        /// NullLogger, because AddLogger flattens and filters before construction and - only takes
        /// subsets of such lists.
        /// </summary>
        private class LoggerContainer : LoggerBase, IDisposable
        {
            public List<LoggerBase> Loggers { get; private set; }

            public override LogLevel Level
            {
                get { return _level; }
                set
                {
                    // Clamps and stores the level on the container first, then passes the raw
                    // value to each member, whose own setter applies its own rules.
                    base.Level = value;
                    for (int i = 0; i < Loggers.Count; i++)
                    {
                        Loggers[i].Level = value;
                    }
                }
            }

            public LoggerContainer(IEnumerable<LoggerBase> loggers)
            {
                // Copies the set into a list, so iteration order stays fixed for the container's
                // lifetime.
                Loggers = loggers.ToList();
            }

            public void Dispose()
            {
                // Only members implementing IDisposable are disposed; the as-cast yields null for
                // the rest and they are skipped.
                for (int i = 0; i < Loggers.Count; i++)
                {
                    (Loggers[i] as IDisposable)?.Dispose();
                }
            }

            public override void Debug(string message)
            {
                for (int i = 0; i < Loggers.Count; i++)
                {
                    Loggers[i].Debug(message);
                }
            }

            public override void Error(string message)
            {
                for (int i = 0; i < Loggers.Count; i++)
                {
                    Loggers[i].Error(message);
                }
            }

            public override void Info(string message)
            {
                for (int i = 0; i < Loggers.Count; i++)
                {
                    Loggers[i].Info(message);
                }
            }

            public override void Warn(string message)
            {
                for (int i = 0; i < Loggers.Count; i++)
                {
                    Loggers[i].Warn(message);
                }
            }

            /// <summary>
            /// Forwards the format string and arguments unformatted, so each member formats them
            /// itself.
            /// </summary>
            public override void Debug(string message, params object[] formatArgs)
            {
                for (int i = 0; i < Loggers.Count; i++)
                {
                    Loggers[i].Debug(message, formatArgs);
                }
            }

            public override void Error(string message, params object[] formatArgs)
            {
                for (int i = 0; i < Loggers.Count; i++)
                {
                    Loggers[i].Error(message, formatArgs);
                }
            }

            public override void Info(string message, params object[] formatArgs)
            {
                for (int i = 0; i < Loggers.Count; i++)
                {
                    Loggers[i].Info(message, formatArgs);
                }
            }

            public override void Warn(string message, params object[] formatArgs)
            {
                for (int i = 0; i < Loggers.Count; i++)
                {
                    Loggers[i].Warn(message, formatArgs);
                }
            }
        }

        /// <summary>
        /// Serialises logging work for subclasses: every instance shares the static queue and event
        /// below, so tasks from all schedulers run one at a time, in enqueue order, on one worker.
        /// </summary>
        protected class Scheduler : IDisposable
        {
            private static readonly AutoResetEvent _executeEvent = new AutoResetEvent(false);
            private static readonly ConcurrentQueue<Action> _executeQueue = new ConcurrentQueue<Action>();

            static Scheduler()
            {
                // Runs once per AppDomain: ExecuteTasks occupies one pool thread for the process's
                // lifetime, and the ProcessExit hook lets it end.
                ThreadPool.UnsafeQueueUserWorkItem(ExecuteTasks, null);
                AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
            }

            public Scheduler(string name)
            {
                _name = name;
            }

            private ConcurrentBoolIndicator _disposedIndicator = new ConcurrentBoolIndicator();

            public void Dispose()
            {
                // Only a call for which CheckAndToggle returns false performs the shutdown; the
                // toggled state also makes Enqueue drop later tasks.
                if (!_disposedIndicator.CheckAndToggle())
                {
                    //执行最后的任务后标记isDisposed=true结束等待
                    _executeQueue.Enqueue(() => { _isDisposed = true; });
                    _executeEvent.Set(); //set to execute last task
                    // The marker sits behind every task already queued by any scheduler, so once
                    // it sets _isDisposed they have all run; the wait gives up after 1000 ms.
                    TaskExtension.WaitUntil(() => _isDisposed).Wait(1000);
                }
            }

            public override string ToString()
            {
                return "LoggerScheduler<" + _name + ">";
            }

            /// <summary>
            /// Tasks are accepted only before Dispose; afterwards they are silently dropped.
            /// </summary>
            public void Enqueue(Action task)
            {
                if (!_disposedIndicator.IsToggled)
                {
                    _executeQueue.Enqueue(task);
                    // An AutoResetEvent may fold several Sets into one wake-up; that is enough
                    // because the worker drains the whole queue on each wake.
                    _executeEvent.Set();
                }
            }

            private static bool _isRunning = true;

            /// <summary>
            /// Worker loop: sleep on the event, then dequeue and run actions until the queue is
            /// empty, then sleep again.
            /// </summary>
            private static void ExecuteTasks(object state)
            {
                while (_isRunning)
                {
                    try
                    {
                        _executeEvent.WaitOne();
                        while (true)
                        {
                            Action action;
                            if (!_executeQueue.TryDequeue(out action)) break;
                            action();
                        }
                    }
                    catch (ThreadAbortException) //被意外终止的线程
                    {
                        // An aborted worker leaves the loop, which ends the single shared worker.
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure from a task has its message printed to the console in
                        // red, the previous colour is restored, and the loop goes back to waiting.
                        var color = Console.ForegroundColor;
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine(ex.Message);
                        Console.ForegroundColor = color;
                    }
                }
            }

            /// <summary>
            /// Clears the flag and wakes the worker, so it drains what is queued and then leaves
            /// the loop instead of blocking on the event for good.
            /// </summary>
            private static void OnProcessExit(object sender, EventArgs e)
            {
                _isRunning = false;
                _executeEvent.Set();
            }

            private bool _isDisposed;
            private string _name;
        }
    }
}
