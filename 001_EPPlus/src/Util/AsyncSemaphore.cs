/*
 * Provides an awaitable counting semaphore. WaitAsync takes a slot if one is free; otherwise it
 * returns a task that completes when Release hands it a slot. Waiters are served first in, first
 * out, and every state change happens under a lock on the waiter queue. Each WaitAsync must be
 * paired with exactly one Release, because the count has no upper limit and extra releases simply
 * add slots.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace EPPlus.Util
{
    internal class AsyncSemaphore
    {
        /// <summary>
        /// Number of free slots; it never goes negative, because WaitAsync only decrements it while
        /// it is positive.
        /// </summary>
        private int _currentCnt;
        private Task _currentCntTask = null;
        private readonly Queue<TaskCompletionSource<bool>> _waiters =
                      new Queue<TaskCompletionSource<bool>>();

        internal AsyncSemaphore(int count) 
        {
            // One already-completed task is reused for every uncontended WaitAsync, so taking a
            // free slot allocates nothing.
            _currentCntTask = Task.FromResult(true);

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("InitCnt");
            }

            _currentCnt = count;
        }

        internal Task WaitAsync()
        {
            lock (_waiters)
            {
                // With a count of 1, the first WaitAsync gets the completed task and the count
                // drops to 0; a second call gets a pending task.
                if (_currentCnt > 0)
                {
                    --_currentCnt;
                    return _currentCntTask;
                }
                else
                {
                    var waiter = new TaskCompletionSource<bool>();
                    _waiters.Enqueue(waiter);
                    return waiter.Task;
                }
            }
        }

        internal void Release()
        {
            TaskCompletionSource<bool> toRelease = null;
            lock (_waiters)
            {
                // A queued waiter receives the slot directly and the count stays 0. In the
                // example, the pending second wait completes, and a further Release raises the
                // count back to 1.
                if (_waiters.Count > 0)
                {
                    toRelease = _waiters.Dequeue();
                }
                else
                {
                    ++_currentCnt;
                }
            }
            // SetResult runs after the lock is released, so continuations that run synchronously
            // do not execute while the lock is held.
            if (toRelease != null)
            {
                toRelease.SetResult(true);
            }
        }
    }
}
