/*
 * Declares the basic file store operations: listing folders, optionally with subfolders, and
 * listing the files in a folder. It also declares uploading and downloading an IFileEntry, each
 * taking an IAsyncResult and returning an IFileEntry.
 */
using System;

using google.drive;
using google.core;
using google.sheets;
using google.tasks;

namespace GarveNo.core
{
    /// <summary>
    /// interface for common filestore operations
    /// </summary>
    interface IFileStore
    {
        IFileInfo[] GetFolders(IFileFolder parentFolder, bool includeSubFolders);
        IFileInfo[] GetFiles(IFileFolder folder);
        IFileEntry UploadFile(IFileEntry fileEntry, IAsyncResult asyncResults);
        IFileEntry DownloadFile(IFileEntry fileEntry, IAsyncResult asyncResults);
    }
}
