using System.Management;
using System.Runtime.InteropServices;

namespace GarveNo.core
{
    /// <summary>
    /// This class contains methods to map and un-map a drive letter to a 
    /// file system folder on the local system.
    /// http://social.msdn.microsoft.com/Forums/en-US/makecsharpwork/thread/35ac7470-7908-429d-bb9b-c02493ee7833/
    /// </summary>
    class DriveMapper
    {
        private class VolumeFunctions
        {
            internal const uint DDD_RAW_TARGET_PATH = 0x00000001;
            internal const uint DDD_REMOVE_DEFINITION = 0x00000002;
            internal const uint DDD_EXACT_MATCH_ON_REMOVE = 0x00000004;
            internal const uint DDD_NO_BROADCAST_SYSTEM = 0x00000008;

            [DllImport("kernel32.dll")]
            internal static extern bool DefineDosDevice(uint dwFlags, string lpDeviceName, string lpTargetPath);
            [DllImport("Kernel32.dll")]
            internal static extern uint QueryDosDevice(string lpDeviceName, string lpTargetPath, uint ucchMax);
        }
        public static void MapDrive(string driveLetter, string localPath)
        {
            // Flags of 0 define the letter as a mapping to the given path. The return value is
            // ignored, so a failed mapping goes unreported.
            VolumeFunctions.DefineDosDevice(0, driveLetter, localPath);
        }

        public static void UnMapDrive(string driveLetter, string localPath)
        {
            // Only a mapping to exactly this path is removed.
            VolumeFunctions.DefineDosDevice(VolumeFunctions.DDD_REMOVE_DEFINITION | VolumeFunctions.DDD_EXACT_MATCH_ON_REMOVE, driveLetter, localPath);
        }
    }
}
