/*
 * Callback interface with a single parameterless method signalling that a sync has started.
 */
namespace GarveNo.core
{
    public interface IControllerCallback
    {
        void SyncStart();
    }
}
