/*
 * Fire-and-forget delay: the action runs on the thread pool after the delay, and any exception it
 * throws stays in the unobserved continuation.
 */
using System;
using System.Threading.Tasks;

namespace SollaLia.Foundation.Utilities
{
    public static class AccurateTimer
    {
        /// <summary>
        /// 在指定毫秒后执行一次
        /// </summary>
        public static void Schedule(Action action, int delayMilliseconds)
        {
            Task.Delay(delayMilliseconds).ContinueWith(_ => action());
        }
    }
}
