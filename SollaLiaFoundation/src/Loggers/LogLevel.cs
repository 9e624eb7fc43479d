/*
 * Levels rise from Off at 0 to Debug at 4, so a numeric comparison decides whether a message
 * passes.
 */
namespace SollaLia.Foundation.Loggers
{
    /// <summary>
    /// 日志级别,级别越高输出越多
    /// </summary>
    public enum LogLevel
    {
        Off = 0,
        Error,
        Warn,
        Info,
        Debug,
    }
}
