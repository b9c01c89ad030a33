/*
 * Handler signature for a status message with local and remote paths and an index out of a total
 * count.
 */
namespace GarveNo.core
{
    public delegate void OnStatusEventHandler(string statusMessage, string localPath, string remotePath, long index, long total);
}
