using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CALTADEX.Kit
{
    public static class TLEXT_Enumerable
    {
        /// <summary>
        /// An array maps straight into a new array.
        /// </summary>
        public static TResult[] map<T, TResult>(this T[] items, Func<T, TResult> f) => items.Select(f).ToArray();

        /// <summary>
        /// Lazy: nothing runs until the result is enumerated (see array()).
        /// </summary>
        public static IEnumerable<TResult> map<T, TResult>(this IEnumerable<T> items, Func<T, TResult> f) => items.Select(f);

        public static T[] array<T>(this IEnumerable<T> items) => items.ToArray();

        public static int count<T>(this IEnumerable<T> items) => items.Count();

        /// <summary>
        /// The first item that matches, or null when none does.
        /// </summary>
        public static T first_obj<T>(this IEnumerable<T> items, Func<T, bool> pred) where T : class => items.FirstOrDefault(pred);

        public static void remove<T>(this List<T> list, T[] items)
        {
            foreach (var item in items)
                list.Remove(item);
        }
    }

    public static class TLEXT_Task
    {
        /// <summary>
        /// Runs next on the given scheduler once the task has finished, however it finished.
        /// </summary>
        public static Task continue_on(this Task task, TaskScheduler scheduler, Action<Task> next) =>
            task.ContinueWith(next, CancellationToken.None, TaskContinuationOptions.None, scheduler);
    }
}
