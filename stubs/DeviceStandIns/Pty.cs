// Stand-in helper: a Linux pseudo-terminal pair; the device serves the master side and a
// SerialPort opens the slave path.
using System;
using System.Runtime.InteropServices;

namespace DeviceStandIns
{
    internal sealed class Pty
    {
        private readonly int _master;
        public readonly string SlavePath;

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

        private const int ReadWrite = 2, NoControllingTerminal = 0x100;

        public Pty()
        {
            _master = posix_openpt(ReadWrite | NoControllingTerminal);
            if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0)
            {
                throw new InvalidOperationException("no pseudo-terminal: errno " + Marshal.GetLastWin32Error());
            }
            SlavePath = Marshal.PtrToStringAnsi(ptsname(_master));
            // Held open so that the master keeps working while no SerialPort has the slave open.
            open(SlavePath, ReadWrite | NoControllingTerminal);
        }

        public int Read(byte[] buffer)
        {
            return (int)read(_master, buffer, (IntPtr)buffer.Length);
        }

        public void Write(byte[] bytes)
        {
            write(_master, bytes, (IntPtr)bytes.Length);
        }
    }
}
