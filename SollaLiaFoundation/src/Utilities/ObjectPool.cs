/*
 * Per-type pools: the nested generic class gives each T its own ConcurrentBag. Spawn reuses a
 * pooled instance or creates one. Despawn adds it back without resetting its state or checking for
 * duplicates.
 */
using System.Collections.Concurrent;

namespace SollaLia.Foundation.Utilities
{
    /// <summary>
    /// 按类型分池的对象池
    /// </summary>
    public static class ObjectPool
    {
        public static T Spawn<T>() where T : class, new()
        {
            T obj;
            return Pool<T>.Objects.TryTake(out obj) ? obj : new T();
        }

        public static void Despawn<T>(T obj) where T : class, new()
        {
            Pool<T>.Objects.Add(obj);
        }

        private static class Pool<T>
        {
            public static readonly ConcurrentBag<T> Objects = new ConcurrentBag<T>();
        }
    }
}
