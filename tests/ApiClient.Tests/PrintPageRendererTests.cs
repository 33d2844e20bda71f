/*
 * Tests PrintPageRenderer through its public calls, and tests drawing by invoking its non-public
 * OnPrintPage handler through reflection on a bitmap. Film builds a one-page renderer that splits
 * the patient's data between the session and the image. Page builds a single-cell page with or
 * without pixel data. Each Draw call renders the next page and reports whether another one
 * follows.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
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
            // The renderer uses a default print configuration and is given null as its third
            // argument.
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
                // PrintToFile returns the path it wrote to, and the file must not be empty.
                Assert.Equal(path, Film().PrintToFile(path));
                Assert.True(new FileInfo(path).Length > 0);
            }
            finally
            {
                File.Delete(path);
            }
        }

        // A 1,1 page (the format's name is an empty literal) whose box holds 2 × 2 white pixels, or none.
        private static PrintDefaults Page(bool withPixels)
        {
            DcmDataset film = new DcmDataset();
            film.AddElementWithValue(DicomTags.ImageDisplayFormat, "\\1,1");
            PrintDefaults page = new PrintDefaults(DicomUID.Generate(), film, ImageBox.GrayscaleImageBoxClass);
            DcmDataset image = new DcmDataset();
            if (withPixels)
            {
                image.AddElementWithValue(DicomTags.Rows, (ushort)2);
                image.AddElementWithValue(DicomTags.Columns, (ushort)2);
                // Four bytes of 255, one byte per pixel for the 2 × 2 image, stored with the OB
                // value representation.
                image.AddItem(new DcmElement(DicomTags.PixelData, "OB", new byte[] { 255, 255, 255, 255 }));
            }
            DcmItemSequence sequence = new DcmItemSequence(DicomTags.BasicGrayscaleImageSequence);
            sequence.AddSequenceItem(image);
            page.ImageBoxes[0].Dataset.AddItem(sequence);
            return page;
        }

        // Draws the film's next page on a 400 × 400 bitmap, as the preview does.
        private static Bitmap Draw(PrintPageRenderer film, out bool hasMorePages)
        {
            Bitmap bitmap = new Bitmap(400, 400);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                Rectangle area = new Rectangle(0, 0, 400, 400);
                // The page bounds and the margin bounds are both the full 400 × 400 area.
                PrintPageEventArgs e = new PrintPageEventArgs(graphics, area, area, new PageSettings());
                // The handler is found by name at run time, so renaming OnPrintPage breaks this
                // test only when it runs. The sender is passed as null.
                typeof(PrintPageRenderer).GetMethod("OnPrintPage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(film, new object[] { null, e });
                // HasMorePages is read after the handler has set it.
                hasMorePages = e.HasMorePages;
            }
            return bitmap;
        }

        [Fact]
        public void AnEmptyImageBoxLeavesTheNextPageAndTheGridFillsTheAreaBelowTheHeader()
        {
            // The first Draw takes the page without pixels and must report another page; the
            // second draws the white page and must report none.
            DicomPrintConfig config = new DicomPrintConfig { PreviewOnly = true, Header = "FILM", Empty = 1 };
            PrintPageRenderer film = new PrintPageRenderer(config, new FilmSessionManager(DicomUID.Generate(), new DcmDataset()), null);
            film.AddPage(Page(false));
            film.AddPage(Page(true));
            bool hasMorePages;
            Draw(film, out hasMorePages).Dispose();
            Assert.True(hasMorePages);

            // The header takes the top 24 units; the white cell fills the rest, less its 4-unit gap.
            using (Bitmap second = Draw(film, out hasMorePages))
            {
                Assert.False(hasMorePages);
                // Pixel (10, 30) lies just below the 24-unit header and must be white, while (10,
                // 398) falls in the bottom gap and must not be.
                Assert.Equal(Color.White.ToArgb(), second.GetPixel(10, 30).ToArgb());
                Assert.NotEqual(Color.White.ToArgb(), second.GetPixel(10, 398).ToArgb());
            }
        }

        [Fact]
        public void BuiltAndFoundPatientEntriesGiveThePatientOfTheFilm()
        {
            PrintPageRenderer film = Film();
            // Building the entry from the film and finding it through the finder must both give a
            // complete entry for the same patient.
            foreach (PatientEntry entry in new[] { film.BuildPatientEntry(), film.FindPatientEntry() })
            {
                Assert.False(entry.NeedsReview);
                // "DOE" comes from the session's name and the birth date from the image's dataset,
                // so the entry must combine both sources.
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
            // The red value of 100 must rise above 140 in the returned bitmap.
            using (Bitmap result = PrintPageRenderer.AdjustBitmap(source, 5f, 0f, 1f))
                Assert.True(result.GetPixel(0, 0).R > 140);
            // Reading Width from a disposed Bitmap throws ArgumentException, which is how the test
            // shows that AdjustBitmap disposed its source.
            Assert.Throws<ArgumentException>(() => source.Width);
        }
    }
}
