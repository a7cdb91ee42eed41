/*
 * Raises Tick on a thread the constructor starts, then sleeps interval milliseconds, forever;
 * handlers added after construction can miss the first tick.
 */
using System;
using System.Threading;

namespace Utility
{
    public class Clock
    {
        public event Action Tick;
        private int interval;

        public Clock(int interval, bool isBackground, int maxStackSize)
        {
            this.interval = interval;
            new Thread(Run, maxStackSize) { IsBackground = isBackground }.Start();
        }

        private void Run()
        {
            while (true)
            {
                Tick?.Invoke();
                Thread.Sleep(interval);
            }
        }
    }
}
