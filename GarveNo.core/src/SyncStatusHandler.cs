
/*
 * Three delegate signatures for sync progress that all take a DocumentSyncMapping. One carries a
 * percentage with a total size and position. The other two carry an action or status text, the
 * paths, the file size and an index out of items.
 */
namespace GarveNo.core
{
    public delegate void SyncStatusActivityPercentHandler(DocumentSyncMapping syncMapping, long percentComplete, long completeSize, long position); 

    public delegate void SyncStatusHandler(DocumentSyncMapping syncMapping, string currentAction, string localPath, string remotePath, long fileSize, int index, int items);

    public delegate void SetDocSyncStatusHandler(DocumentSyncMapping mapping, string status, string localPath, string remotePath, long fileSize, int index, int items);
}
