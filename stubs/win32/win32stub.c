/* Stand-in for the two Windows API calls GarveNo.core makes (user32 GetDesktopWindow,
   kernel32 GetFileInformationByHandle), for Mono on Linux; GarveNo.core.dll.config maps them here. */
#include <stdint.h>
#include <string.h>
#include <sys/stat.h>

typedef struct { uint32_t low, high; } FILETIME;
typedef struct {
    uint32_t FileAttributes;
    FILETIME CreationTime, LastAccessTime, LastWriteTime;
    uint32_t VolumeSerialNumber, FileSizeHigh, FileSizeLow, NumberOfLinks, FileIndexHigh, FileIndexLow;
} BY_HANDLE_FILE_INFORMATION;

/* No desktop window: Control.FromHandle then finds no control, as on Windows. */
void *GetDesktopWindow(void) { return 0; }

static FILETIME filetime(time_t t)
{
    uint64_t v = ((uint64_t)t + 11644473600ULL) * 10000000ULL;
    FILETIME f = { (uint32_t)v, (uint32_t)(v >> 32) };
    return f;
}

/* Mono's file handle is the descriptor; the inode stands for NTFS's file index. */
int GetFileInformationByHandle(intptr_t handle, BY_HANDLE_FILE_INFORMATION *info)
{
    struct stat st;
    memset(info, 0, sizeof *info);
    if (fstat((int)handle, &st) != 0)
        return 0;
    info->FileAttributes = S_ISDIR(st.st_mode) ? 0x10 : 0x80;
    info->CreationTime = filetime(st.st_ctime);
    info->LastAccessTime = filetime(st.st_atime);
    info->LastWriteTime = filetime(st.st_mtime);
    info->VolumeSerialNumber = (uint32_t)st.st_dev;
    info->FileSizeHigh = (uint32_t)((uint64_t)st.st_size >> 32);
    info->FileSizeLow = (uint32_t)st.st_size;
    info->NumberOfLinks = (uint32_t)st.st_nlink;
    info->FileIndexHigh = (uint32_t)((uint64_t)st.st_ino >> 32);
    info->FileIndexLow = (uint32_t)st.st_ino;
    return 1;
}
