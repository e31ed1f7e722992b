// Stand-in for the door lock: prints and counts each opening.
using System;
using System.Threading;

namespace IrisDoor
{
    public class DoorSystem
    {
        /// <summary>How many times the door was opened.</summary>
        public static int OpenCount = 0;

        public static void open()
        {
            Console.WriteLine("[door] open #" + Interlocked.Increment(ref OpenCount));
        }
    }
}
