/*
 * Counting semaphore built on Monitor: Wait blocks until the count is above zero and takes one
 * unit. TryRelease returns one unit and wakes all waiters unless the count already equals the
 * limit, in which case it returns false.
 */
using System.Threading;

namespace DraveZa_Library
{
public class CusSemaphore
    {
        private int count;
        private int limit;
        private int timeout = 1000;
        private object locker = new object();

        public CusSemaphore(int initialCount, int maximumCount)
        {
            this.count = initialCount;
            this.limit = maximumCount;
        }

        public void Wait()
        {
            lock (this.locker)
            {
                // The loop rechecks after each wake-up because PulseAll wakes every waiter while
                // only some can take a unit.
                while(this.count == 0)
                {
                    Monitor.Wait(this.locker);
                }
                --this.count;
            }
        }

        public bool TryRelease()
        {
            lock (this.locker)
            {
                if (this.count < this.limit)
                {
                    ++this.count;
                    Monitor.PulseAll(this.locker);
                    return true;
                }
                return false;
            }
        }
    }
}
