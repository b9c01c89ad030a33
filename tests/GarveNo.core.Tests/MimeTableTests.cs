/*
 * MimeTable.GetMimeType accepts an extension with or without its leading dot, and returns null for
 * one it does not know.
 */
using GarveNo.core;
using Xunit;

namespace GarveNo.core.Tests
{
    public class MimeTableTests
    {
        [Fact]
        public void AnswersWithOrWithoutTheDotAndNullForUnknown()
        {
            MimeTable table = new MimeTable();
            Assert.Equal("application/pdf", table.GetMimeType("pdf"));
            Assert.Equal("application/pdf", table.GetMimeType(".pdf"));
            Assert.Null(table.GetMimeType(".nosuchext"));
        }
    }
}
