/*
 * An image box reads its magnification type and max density from its film box when it has none of
 * its own. Duplicate gives a box whose changes leave the original untouched.
 */
using Dicom.Data;
using Xunit;

namespace ApiClient.Tests
{
    public class ImageBoxTests
    {
        [Fact]
        public void BoxValuesFallBackToItsFilmBoxAndDuplicateCopiesTheDataset()
        {
            DcmDataset film = new DcmDataset();
            film.AddElementWithValue(DicomTags.MagnificationType, "CUBIC");
            film.AddElementWithValue(DicomTags.MaxDensity, (ushort)300);
            // PrintDefaults creates the image boxes from the film dataset, and the first one is
            // checked.
            ImageBox box = new PrintDefaults(DicomUID.Generate(), film, ImageBox.GrayscaleImageBoxClass).ImageBoxes[0];
            Assert.Equal("CUBIC", box.MagnificationType);
            Assert.Equal(300, box.MaxDensity);

            ImageBox copy = box.Duplicate();
            copy.MaxDensity = 250;
            Assert.Equal(250, copy.MaxDensity);
            Assert.Equal(300, box.MaxDensity);
        }
    }
}
