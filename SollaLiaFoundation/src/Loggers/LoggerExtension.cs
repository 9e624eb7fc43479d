/*
 * Adds helpers on LoggerBase that forward a message to the matching level method. A separate
 * exception helper writes the stack traces of an exception and its inner chain, plus details of
 * the innermost one, as a single Error entry. It then raises the static OnException event.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;


namespace SollaLia.Foundation.Loggers
{
    public static class LoggerExtension
    {
        /// <summary>
        /// 异常事件，传入消息和异常
        /// </summary>
        public static event Action<string, Exception> OnException;

        /// <summary>
        /// 调试
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="message"></param>
        /// <param name="sourceFile"></param>
        /// <param name="caller"></param>
        [Conditional("DEBUG")]
        public static void FuncDebug(this LoggerBase logger, string message, string sourceFile = "", string caller = "")
        {
            // Like the other Func methods, it passes only the message on; with DEBUG undefined,
            // each call site of FuncDebug is removed.
            logger.Debug(message);
        }

        /// <summary>
        /// 信息
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="message"></param>
        /// <param name="sourceFile"></param>
        /// <param name="caller"></param>
        public static void FuncInfo(this LoggerBase logger, string message, string sourceFile = "", string caller = "")
        {
            logger.Info(message);
        }

        /// <summary>
        /// 警告
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="message"></param>
        /// <param name="sourceFile"></param>
        /// <param name="caller"></param>
        public static void FuncWarn(this LoggerBase logger, string message, string sourceFile = "", string caller = "")
        {
            logger.Warn(message);
        }

        /// <summary>
        /// 错误
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="message"></param>
        /// <param name="sourceFile"></param>
        /// <param name="caller"></param>
        public static void FuncError(this LoggerBase logger, string message, string sourceFile = "", string caller = "")
        {
            logger.Error(message);
        }

        /// <summary>
        /// 异常级别LOG
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="exception"></param>
        /// <param name="sourceFile"></param>
        /// <param name="caller"></param>
        public static void FuncException(this LoggerBase logger, Exception exception, string sourceFile = "", string caller = "")
        {
            // A null message makes the text start with a space, as in " An exception occurs", and
            // the event receives an empty string.
            FuncException(logger, null, exception, sourceFile, caller);
        }

        /// <summary>
        /// 异常级别LOG
        /// </summary>
        public static void FuncException(this LoggerBase logger, object message, Exception exception, string sourceFile = "", string caller = "")
        {
            // The exception must not be null, since Exception() reads its StackTrace straight
            // away.
            StringBuilder stringBuilder = new StringBuilder($"{message} An exception occurs");
            Exception(stringBuilder, exception);
            logger.Error(stringBuilder.ToString());
            try
            {
                // Raised after the Error entry is written; a throwing handler is caught and its
                // message and stack trace are logged as an error, so the caller never sees it.
                OnException?.Invoke(string.Format("{0}", message), exception);
            }
            catch (Exception ex)
            {
                FuncError(logger, ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Appends the stack trace of each exception from outermost to innermost, recursing into
        /// InnerException and returning early, so the type, message and extra detail line come only
        /// from the innermost one. Example: an exception wrapping a SocketException gives two
        /// traces, then the SocketException's type and message, then its SocketErrorCode.
        /// </summary>
        private static void Exception(StringBuilder stringBuilder, Exception exception)
        {
            // The first trace follows the header text directly, with no line break; an exception
            // that was never thrown has a null trace and adds an empty line.
            stringBuilder.AppendLine(exception.StackTrace ?? "");
            var innerException = exception.InnerException;
            if (innerException != null)
            {
                Exception(stringBuilder, innerException);
                return;
            }

            stringBuilder.AppendLine($"{exception.GetType()}, {exception.Message}");
            if (exception is ArgumentOutOfRangeException outOfRangeException)
            {
                stringBuilder.AppendLine($"ArgumentOutOfRangeException Value : {outOfRangeException.ActualValue}");
            }
            else if (exception is FileLoadException fileLoadException)
            {
                stringBuilder.AppendLine($"FileLoadException File : {fileLoadException.FileName}");
            }
            else if (exception is SocketException socketException)
            {
                stringBuilder.AppendLine($"SocketException ErrorCode : {socketException.SocketErrorCode}");
            }
        }
    }
}
