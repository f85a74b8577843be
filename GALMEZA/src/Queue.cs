using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace GALMEZA
{

    /// <summary>
    /// Need to use "using" directive in your source code
    /// in order to garanty proper resorce disposing!!!
    /// 
    /// All defined methods are thread safe.
    /// </summary>
    public sealed class QueueExt<Item> : IDisposable
    {
        /// <summary>
        /// A doubly linked list of cells guarded by lock(this); every wait and pulse uses the same
        /// monitor.
        /// </summary>
        private bool disposed;
        private int count;
        private Cell first, last;
        private long freq;

        public int Count
        {
            get
            {
                return count;
            }
        }

        public QueueExt()
        {
            Performance.QueryPerformanceFrequency(out freq);
        }

        /// <summary>
        /// Places new item to the end of queue
        /// </summary>
        public bool Deposit(Item item)
        {
            bool result = false;
            Cell cell;

            lock (this)
            {
                if (!disposed)
                {
                    cell = new Cell();
                    cell.Item = item;
                    if (first == null)
                        first = cell;
                    else
                    {
                        cell.prev = last;
                        last.next = cell;
                    }
                    last = cell;
                    result = true;
                    count++;

                    // Wakes all waiting Fetch calls; one of them takes the item and the others see
                    // count 0 and wait again.
                    Monitor.PulseAll(this);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns first element or waits in the thread if queue is empty.
        /// This method will block all other threads.
        /// </summary>
        /// <param name="item"></param>
        /// <returns>False if queue is empty while method is waiting</returns>
        public bool Fetch(out Item item)
        {
            bool result;

            lock (this)
            {
                // Loops because Wait can return while another thread has already taken the item;
                // Dispose ends the wait with false.
                while (!disposed && count == 0)
                {
                    Monitor.Wait(this);
                }

                // After Dispose, first is null, so the item is the default value and the result is
                // false.
                result = first != null;

                if (result)
                {
                    item = first.Item;
                    Remove(first);
                }
                else
                {
                    item = default(Item);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns first element or waits in the thread if queue is empty.
        /// This method will block all other threads.
        /// </summary>
        /// <param name="item"></param>
        /// <returns>False if queue is empty while method is waiting</returns>
        public bool Fetch(out Item item, double dt)
        {
            bool result;

            lock (this)
            {
                double remains = dt;
                long now;
                long start;
                Performance.QueryPerformanceCounter(out start);

                while (!disposed && count == 0 && dt > 0)
                {
                    // The cast truncates, so 0.4 ms left becomes Wait(0), which returns at once
                    // and ends the loop once dt drops to 0.
                    Monitor.Wait(this, (int)dt);
                    Performance.QueryPerformanceCounter(out now);
                    // Remaining time is taken from the high-resolution counter: with freq
                    // 10,000,000 and 25,000,000 ticks elapsed, 2,500 ms have passed.
                    dt = remains - (1000.0 * (now - start)) / freq;
                }

                result = first != null;

                if (result)
                {
                    item = first.Item;
                    Remove(first);
                }
                else
                {
                    item = default(Item);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns first element or waits in the thread if queue is empty.
        /// This method will block all other threads.
        /// </summary>
        /// <param name="item"></param>
        /// <returns>False if queue is empty while method is waiting</returns>
        public bool Fetch(out Item item, TimeSpan dt)
        {
            bool result;

            lock (this)
            {
                // The deadline uses UTC so clock changes for local time do not stretch or cut the
                // wait.
                DateTime end = DateTime.UtcNow.Add(dt);

                while (!disposed && count == 0 && dt > TimeSpan.Zero)
                {
                    Monitor.Wait(this, dt);
                    // Waking early for another reader's item leaves only the remaining time for
                    // the next wait.
                    dt = end - DateTime.UtcNow;
                }

                result = first != null;

                if (result)
                {
                    item = first.Item;
                    Remove(first);
                }
                else
                {
                    item = default(Item);
                }
            }

            return result;
        }

        /// <summary>
        /// Removes all instances of item
        /// This method will block all other threads.
        /// </summary>
        /// <returns>Number of removed instances</returns>
        public int RemoveItems(Item item)
        {
            Cell cell;
            int result = 0;

            lock (this)
            {
                if (count > 0)
                {
                    // Each pass searches again from the head, so n matches cost n full scans.
                    while (TryGetCell(item, out cell))
                    {
                        Remove(cell);
                        result++;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Performs instant item removal.
        /// </summary>
        /// <param name="cell"></param>
        private void Remove(Cell cell)
        {
            Cell prev = cell.prev;
            Cell next = cell.next;

            if (cell == first)
                first = next;

            if (cell == last)
                last = prev;

            if (prev != null)
                prev.next = next;

            if (next != null)
                next.prev = prev;

            // Remove does not clear the removed cell's own links.
            count--;
        }

        /// <summary>
        /// Returns queue item trying to find the given key.
        /// By this time the queue cannot be empty.
        /// </summary>
        private bool TryGetCell(Item item, out Cell result)
        {
            Cell cell = first;

            // The static Equals matches a stored null with a null key and skips it otherwise.
            while ((cell != null) && !Equals(cell.Item, item))
                cell = cell.next;

            result = cell;
            return cell != null;
        }

        /// <summary>
        /// Removes all items from the queue
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                // Clear does not pulse waiters, since an empty queue gives them nothing to take.
                first = null;
                last = null;
                count = 0;
            }
        }
        
        /// <summary>
        /// A part of IDisposable implementation
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (!disposed)
                {
                    disposed = true;
                    first = null;
                    last = null;
                    count = 0;
                }

                // Pulses even on repeat calls so that any waiting Fetch wakes, sees disposed, and
                // returns.
                Monitor.PulseAll(this);
            }
        }

        /// <summary>
        /// Returns queue items as list copy.
        /// The receipt is guaranted to be generic list.
        /// </summary>
        /// <returns>Queue as IList
        /// list will ot be null but can be empty</returns>
        public List<Item> ToList()
        {
            List<Item> result = null;

            lock (this)
            {
                if (count > 0)
                {
                    result = new List<Item>(count);
                    for (Cell cell = first; cell != null; cell = cell.next)
                    {
                        result.Add(cell.Item);
                    }
                }
                else
                {
                    result = new List<Item>(0);
                }
            }

            return result;
        }

        /// <summary>
        /// A part of IDisposable implementation
        /// </summary>
        ~QueueExt()
        {
            // The finalizer takes the same lock; no thread can be waiting on an unreachable queue.
            Dispose();
        }

        public sealed class Cell
        {
            public Item Item;
            public Cell prev;
            public Cell next;
        }       
    }

    /// <summary>
    /// High-resolution counter used by the millisecond Fetch; the frequency is read once in
    /// the constructor. Stopwatch gives it on every platform, Mono on Linux included.
    /// </summary>
    public static class Performance
    {
        public static int QueryPerformanceFrequency(out long frequency)
        {
            frequency = System.Diagnostics.Stopwatch.Frequency;
            return 1;
        }

        public static int QueryPerformanceCounter(out long counter)
        {
            counter = System.Diagnostics.Stopwatch.GetTimestamp();
            return 1;
        }
    }
}
