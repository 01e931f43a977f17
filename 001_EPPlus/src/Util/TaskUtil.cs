using System;
using System.Threading.Tasks;

namespace EPPlus.Util
{
    /// <summary>
    /// Back-port of Task.Run and Task.Delay, which .NET 4.0 lacks.
    /// </summary>
    public static class TaskUtil
    {
        public static Task Run(Action action)
        {
            return Task.Run(action);
        }

        /// <summary>Runs an asynchronous function; the task ends when the function's task ends.</summary>
        public static Task Run(Func<Task> function)
        {
            return Task.Run(function);
        }

        /// <summary>The task's result is the function's return value as it is: a returned task is not awaited.</summary>
        public static Task<T> Run<T>(Func<T> function)
        {
            return Task.Factory.StartNew(function, System.Threading.CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
        }

        public static Task Delay(int millisecondsDelay)
        {
            return Task.Delay(millisecondsDelay);
        }
    }
}
