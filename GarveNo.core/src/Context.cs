using Google.GData.Documents;

namespace GarveNo.core
{
    /// <summary>
    /// The services one sync mapping talks to.
    /// </summary>
    public class Context
    {
        public DocumentsService GoogleDocuments;
    }
}
