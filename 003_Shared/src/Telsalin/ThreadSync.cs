using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Telsalin
{
    /// <summary>The .NET thread on which the interpreter runs the APL thread that a map describes.</summary>
    internal unsafe class ThreadSync
    {
        readonly Thread thread;

        public ThreadSync(sTelsalinInterfaces* sdyalog, ThreadMap* map)
        {
            RunThreadFn run = Marshal.GetDelegateForFunctionPointer<RunThreadFn>(sdyalog->RunThread);
            IntPtr m = (IntPtr)map;
            thread = new Thread(() => run((ThreadMap*)m));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Aborts the thread if it still runs and, when del is non-zero, waits for it to end;
        /// 1 if it was still running, else 0.
        /// </summary>
        public int Abort(int del)
        {
            if (!thread.IsAlive)
                return 0;
            thread.Abort();
            if (del != 0)
                thread.Join();
            return 1;
        }
    }
}
