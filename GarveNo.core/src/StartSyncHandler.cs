/*
 * Delegate type with no parameters and no return value, named for starting a sync.
 */
namespace GarveNo.core
{
    public delegate void StartSyncHandler();
}
