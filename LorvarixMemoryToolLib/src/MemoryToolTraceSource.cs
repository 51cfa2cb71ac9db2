/*
 * Shares one TraceSource across the library and hands out sequence numbers from a static counter.
 */
using System;
using System.Diagnostics;

namespace Lorvarix.MemoryToolLib
{
    public class MemoryToolTraceSource
    {
        static public System.Diagnostics.TraceSource Tracer = new TraceSource("Lorvarix.MTL");

        private static volatile UInt16 _sequenceNumber = 0;

        static public int SeqNum
        {
            get
            {
                // Post-increment returns the current value and then advances the UInt16 counter.
                UInt16 seqNum = _sequenceNumber++;
                return seqNum;
            }
        }

    }
}
