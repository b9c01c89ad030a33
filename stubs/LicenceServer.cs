// Stand-in for the vendor's licence server, which can't be reached: it refuses every registration.
namespace GarveNo.core
{
    internal static class LicenceServer
    {
        public static bool IsRegistered()
        {
            return false;
        }
    }
}
