/*
 * Windows interop declarations: a wrapper that splits a command line into arguments through
 * shell32's CommandLineToArgvW and frees the returned block with LocalFree, and a delegate type
 * for window-message handlers keyed by the WM enum.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Microsoft.Shell
{
    /// <summary>
    /// This attribute skips the runtime's security stack walk on these native calls.
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurity]
    static class NativeMethods
    {
        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);

        // 파라미터 분리를 위해 커맨드라인을 해석한다.
        [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
        static extern IntPtr _CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string cmdLine, out int numArgs);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        static extern IntPtr _LocalFree(IntPtr hMem);

        // 파라미터 분리를 위해 커맨드라인을 해석한다.
        public static string[] CommandLineToArgvW(string cmdLine)
        {
            IntPtr argv = IntPtr.Zero;
            try
            {
                int numArgs = 0;
                // On success this returns one block that holds an array of numArgs pointers to
                // UTF-16 strings; zero means the call failed.
                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                if (argv == IntPtr.Zero)
                {
                    throw new Win32Exception();
                }

                var result = new string[numArgs];
                for (int i = 0; i < numArgs; i++)
                {
                    // Element i sits at byte offset i times the pointer size, so i = 2 reads
                    // offset 16 in a 64-bit process.
                    IntPtr currArg = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    result[i] = Marshal.PtrToStringUni(currArg);
                }

                return result;
            }
            finally
            {
                // This runs on both the success path and the throw path, so the block from
                // CommandLineToArgvW is released either way.
                _LocalFree(argv);
            }
        }
    }

    /// <summary>
    /// Window message numbers for MessageHandler. No handler is installed, so none is listed.
    /// </summary>
    internal enum WM : uint
    {
    }
}
