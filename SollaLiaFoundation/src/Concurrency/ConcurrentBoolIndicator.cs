/*
 * One-shot flag held in an int, 0 unset and 1 set, that can be set but never cleared.
 */
using System.Threading;

namespace SollaLia.Foundation.Concurrency
{
    /// <summary>
    /// 线程安全的一次性标记
    /// </summary>
    public sealed class ConcurrentBoolIndicator
    {
        private int _toggled;

        public bool IsToggled
        {
            get { return Volatile.Read(ref _toggled) != 0; }
        }

        /// <summary>
        /// 设置标记,返回设置前的值,所以只有第一次调用返回false
        /// </summary>
        public bool CheckAndToggle()
        {
            // Exchange is atomic, so among racing callers exactly one sees 0 and gets false.
            return Interlocked.Exchange(ref _toggled, 1) != 0;
        }
    }
}
