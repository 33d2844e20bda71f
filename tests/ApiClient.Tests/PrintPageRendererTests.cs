using System;
using System.Drawing;
using System.IO;
using Dicom.Data;
using Dicom.PrintScp;
using Xunit;

namespace ApiClient.Tests
{
    public class PrintPageRendererTests
    {
        // A one-page film: the patient's name on the session, the birth date in the image box's image.
        private static PrintPageRenderer Film()
        {
            DcmDataset session = new DcmDataset();
            session.AddElementWithValue(DicomTags.PatientsName, "DOE^JOHN");
            PrintDefaults page = new PrintDefaults(DicomUID.Generate(), new DcmDataset(), ImageBox.GrayscaleImageBoxClass);
            DcmDataset image = new DcmDataset();
            image.AddElementWithValue(DicomTags.PatientsBirthDate, "19700101");
            DcmItemSequence sequence = new DcmItemSequence(DicomTags.BasicGrayscaleImageSequence);
            sequence.AddSequenceItem(image);
            page.ImageBoxes[0].Dataset.AddItem(sequence);
            PrintPageRenderer renderer = new PrintPageRenderer(new DicomPrintConfig(), new FilmSessionManager(DicomUID.Generate(), session), null);
            renderer.AddPage(page);
            return renderer;
        }

        [Fact]
        public void PrintToFileWritesTheFilmThroughTheProfilePrinter()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ps");
            try
            {
                Assert.Equal(path, Film().PrintToFile(path));
                Assert.True(new FileInfo(path).Length > 0);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FilmSessionAndFilmBoxGiveThePatientOfTheFilm()
        {
            PrintPageRenderer film = Film();
            foreach (PatientEntry entry in new[] { film.CreateFilmSession(), film.CreateFilmBox() })
            {
                Assert.False(entry.NeedsReview);
                Assert.Equal("DOE19700101", entry.Patient.BuildSortKey());
            }
        }

        [Fact]
        public void AdjustBitmapBrightensPixelsAndDisposesItsSource()
        {
            Bitmap source = new Bitmap(2, 2);
            // libgdiplus makes new bitmaps at 0 dpi, which SetResolution refuses.
            source.SetResolution(96f, 96f);
            source.SetPixel(0, 0, Color.FromArgb(100, 100, 100));
            using (Bitmap result = PrintPageRenderer.AdjustBitmap(source, 5f, 0f, 1f))
                Assert.True(result.GetPixel(0, 0).R > 140);
            Assert.Throws<ArgumentException>(() => source.Width);
        }
    }
}
