/*
 * Enumeration with two values naming the sync direction, either Google to Outlook or Outlook to
 * Google.
 */
namespace GarveNo.core
{
    public enum SyncDirection
    {
        Google2Outlook,
        Outlook2Google
    }
}
