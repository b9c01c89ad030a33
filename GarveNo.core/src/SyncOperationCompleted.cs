/*
 * Delegate type with no parameters and no return value, named for signalling a completed sync
 * operation.
 */
namespace GarveNo.core
{
    public delegate void SyncOperationCompleted();
}
