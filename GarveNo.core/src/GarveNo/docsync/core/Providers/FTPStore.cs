/*
 * An internal class with only an empty constructor and no members.
 */
using GarveNo.core;

namespace GarveNo.docsync.core.Providers
{
    class FTPStore
    {
        public FTPStore()
        {
        }
    }
}
