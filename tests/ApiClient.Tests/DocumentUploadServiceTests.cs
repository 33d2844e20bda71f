/*
 * Expects UploadDocument to fail with an InvalidOperationException whose message equals the string
 * that Module.q returns for the same key.
 */
using System;
using Xunit;

namespace ApiClient.Tests
{
    public class DocumentUploadServiceTests
    {
        [Fact]
        public void UploadIsRefusedWhileUploadIsDisabled()
        {
            InvalidOperationException refused = Assert.Throws<InvalidOperationException>(() =>
                new DocumentUploadService().UploadDocument(new TaggedRecord("DOE", "P1", "19700101"), "a.ps", "a.ps", "film", null));
            Assert.Equal(Module.q<string>(3620303591u), refused.Message);
        }
    }
}
