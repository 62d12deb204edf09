/*
 * Runs an action while holding the monitor of the object itself, so it is exclusive with any other
 * lock on that same object. A null obj makes lock throw.
 */
using System;

namespace MdcQM.Core
{
    /// <summary>
    /// 集合共用的鎖定輔助
    /// </summary>
    public static class Map
    {
        /// <summary>
        /// 鎖定物件並對它執行動作
        /// </summary>
        public static void Lock<T>(T obj, Action<T> action) where T : class
        {
            lock (obj)
            {
                action(obj);
            }
        }
    }
}
