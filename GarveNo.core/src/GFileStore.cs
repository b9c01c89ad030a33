/*
 * An internal class with only an empty constructor and no members.
 */
using Google.GData.Client;
using GarveNo.core;
using Google.GData.Documents;
using Google.GData.Client.ResumableUpload;


namespace GarveNo.core
{
    class GFileStore
    {
        public GFileStore()
        {
        }
    }
}
