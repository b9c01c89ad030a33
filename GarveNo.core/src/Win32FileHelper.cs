/*
 * Declares the kernel32 GetFileInformationByHandle call and the struct it fills. Managed code can
 * then read a file's attributes, times, size, link count, volume serial number and file index from
 * an open handle.
 */
using System;
using System.Runtime.InteropServices;

namespace GarveNo.core
{
    /// <summary>
    /// The kernel32 call that gives a file's volume index, which stays the same across renames.
    /// </summary>
    public class Win32FileHelper
    {
        /// <summary>
        /// Sequential layout keeps the fields in the order the native struct expects; reordering or
        /// inserting a field would misread every field after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BY_HANDLE_FILE_INFORMATION
        {
            public uint FileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;
            public uint VolumeSerialNumber;
            /// <summary>
            /// The size is split into two 32-bit halves and is joined the same way as the file
            /// index below.
            /// </summary>
            public uint FileSizeHigh;
            public uint FileSizeLow;
            public uint NumberOfLinks;
            /// <summary>
            /// FileIndexHigh 1 and FileIndexLow 5 combine as ((ulong)1 &lt;&lt; 32) | 5 =
            /// 4294967301; together with VolumeSerialNumber this names one file.
            /// </summary>
            public uint FileIndexHigh;
            public uint FileIndexLow;
        }

        /// <summary>
        /// SetLastError lets a caller read Marshal.GetLastWin32Error after a false return; hFile
        /// must be an open handle, and the struct's contents mean nothing when the call fails.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetFileInformationByHandle(IntPtr hFile, out BY_HANDLE_FILE_INFORMATION lpFileInformation);
    }
}
