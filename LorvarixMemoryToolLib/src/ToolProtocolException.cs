/*
 * Exception type derived from MemoryToolException that adds no members; its constructors forward
 * an optional message and inner exception to the base class.
 */
using System;

namespace Lorvarix.MemoryToolLib
{
    public class ToolProtocolException : MemoryToolException
    {
        public ToolProtocolException()
        {
        }

        public ToolProtocolException(string message)
            : base(message)
        {
        }

        public ToolProtocolException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
