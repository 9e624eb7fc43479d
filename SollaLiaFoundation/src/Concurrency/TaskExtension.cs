/*
 * Polls a condition on the thread pool about every millisecond. The task never completes while the
 * condition stays false, and it faults if the condition throws.
 */
using System;
using System.Threading.Tasks;

namespace SollaLia.Foundation.Concurrency
{
    public static class TaskExtension
    {
        /// <summary>
        /// 返回在条件成立时完成的任务
        /// </summary>
        public static Task WaitUntil(Func<bool> condition)
        {
            return Task.Run(async () =>
            {
                while (!condition())
                {
                    await Task.Delay(1);
                }
            });
        }
    }
}
