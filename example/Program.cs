/*
 * Writes to a console logger and a file logger combined into one, then drives a two-state machine:
 * Idle moves to Running on the "start" parameter, and Running goes back to Idle once a counter
 * passes 2. Both states share the one logger, so every enter and exit is logged with the machine's
 * steps.
 */
using System;
using SollaLia.Foundation.Loggers;
using SollaLia.Foundation.StatePattern;

namespace SollaLia.Example
{
    /// <summary>
    /// Logs to the console and to logs/example.log through one group, and runs a small state
    /// machine whose "start" trigger moves it from Idle to Running.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Logs its own name on each enter and exit, so transitions show up in the log without code
        /// in the machine itself.
        /// </summary>
        private sealed class LoggedState : State
        {
            private readonly LoggerBase _logger;

            public LoggedState(string name, LoggerBase logger) : base(name)
            {
                _logger = logger;
            }

            protected override void OnStateEnter(StateMachine stateMachine, object data)
            {
                _logger.Info("enter {0}", Name);
            }

            protected override void OnStateExit(StateMachine stateMachine, object data)
            {
                _logger.Info("exit {0}", Name);
            }
        }

        private static void Main()
        {
            var file = new FileLogger("logs/example");
            LoggerBase logger = ConsoleLogger.Default + file;
            logger.Level = LogLevel.Debug;
            logger.Debug("logging to the console and to {0}.log", file.FileName);

            var idle = new LoggedState("Idle", logger);
            var running = new LoggedState("Running", logger);
            int ticks = 0;
            idle.AddTransition(new TriggerCondition("start"), running);
            // The lambda bumps ticks each time it runs, so it first returns true on its third
            // call, when ticks is 3.
            running.AddTransition(() => ++ticks > 2, idle);
            var machine = new StateMachine { CurrentState = idle };

            // This Update runs before the trigger is set, so the state logged next shows where the
            // machine stands without "start".
            machine.Update();
            logger.Info("state {0}, setting the start trigger", machine.CurrentState.Name);
            machine.SetParameter("start", true);
            for (int i = 0; i < 4; i++)
            {
                machine.Update();
                logger.Info("state {0}, start trigger {1}", machine.CurrentState.Name, machine.GetParameter<bool>("start"));
            }

            logger.Warn("example done");
            ((IDisposable)logger).Dispose();
        }
    }
}
