/*
 * Turns a command-line string into an argument array through shell32's CommandLineToArgvW. Each
 * pointer in the returned native block is read and copied into a managed string, and the finally
 * block frees the block with LocalFree even if copying throws.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace NationalInstruments.VeriStand.Internal
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Splits a command line the way Windows splits a program's arguments.
        /// </summary>
        public static string[] CommandLineToArguments(string commandLine)
        {
            int count;
            IntPtr argv = CommandLineToArgvW(commandLine, out count);
            // A zero pointer means the call failed; the parameterless Win32Exception reads the
            // last Win32 error, which SetLastError = true on the import keeps available.
            if (argv == IntPtr.Zero)
                throw new Win32Exception();
            try
            {
                // The block holds count pointers to the argument strings.
                string[] arguments = new string[count];
                for (int i = 0; i < count; i++)
                    arguments[i] = Marshal.PtrToStringUni(Marshal.ReadIntPtr(argv, i * IntPtr.Size));
                return arguments;
            }
            finally
            {
                LocalFree(argv);
            }
        }

        [DllImport("shell32.dll", SetLastError = true)]
        private static extern IntPtr CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string lpCmdLine, out int pNumArgs);

        [DllImport("kernel32")]
        private static extern IntPtr LocalFree(IntPtr hMem);
    }
}
