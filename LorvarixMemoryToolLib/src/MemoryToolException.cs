/*
 * Declares an exception type whose three constructors pass an optional message and inner exception
 * to Exception.
 */
using System;

namespace Lorvarix.MemoryToolLib
{
    public class MemoryToolException : Exception
    {
        public MemoryToolException() { }
        public MemoryToolException(string message) : base(message) { }
        public MemoryToolException(string message, Exception inner) : base(message, inner) { }
    }
}
