
namespace GarveNo.core
{
    /// <summary>
    /// Provides a common interface for all major library controllers
    /// </summary>
    public interface IController
    {
        /// <summary>
        /// Generic event for tracking the percentage complete
        /// </summary>
        event DocSyncPercentComplete PercentComplete;


        /// <summary>
        /// Cancels the current operation
        /// </summary>
        void AbortCurrentSync();
    }
}
