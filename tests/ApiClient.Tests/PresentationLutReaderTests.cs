/*
 * Table builds a Presentation LUT Sequence holding one item, with the given descriptor and 256
 * descending 12-bit entries, 4095, 4079 and so on down to 15. The tests trace input values through
 * that table, and through a shape or no LUT at all, to 8-bit outputs.
 */
using System;
using System.Linq;
using Dicom.Data;
using Xunit;

namespace ApiClient.Tests
{
    public class PresentationLutReaderTests
    {
        private static PresentationLutReader Table(string descriptor)
        {
            DcmDataset item = new DcmDataset();
            item.AddElementWithValue(DicomTags.LUTDescriptor, descriptor);
            item.AddElementWithValue(DicomTags.LUTData, string.Join("\\", Enumerable.Range(0, 256).Select(i => 4095 - i * 16)));
            DcmItemSequence sequence = new DcmItemSequence(DicomTags.PresentationLUTSequence);
            sequence.AddSequenceItem(item);
            DcmDataset dataset = new DcmDataset();
            dataset.AddItem(sequence);
            return new PresentationLutReader(null, dataset);
        }

        [Fact]
        public void TableMapsFromTheFirstMappedValueAndClampsAtBothEnds()
        {
            // 200 entries from 100, 12 bits per entry (256 given): entry i holds 4095 - 16 i.
            PresentationLutReader lut = Table("200\\100\\12");
            // 50 lies below the first mapped value of 100, so entry 0 (4095) is used, and 4095 of
            // a 12-bit range scales to 255.
            Assert.Equal(255, lut.MapValue(50, 4095));
            // 150 reads entry 50, which holds 4095 − 800 = 3295; 3295 × 255 / 4095 ≈ 205.2, which
            // gives 205.
            Assert.Equal(205, lut.MapValue(150, 4095));
            // 400 lies past the last mapped value of 299, so it clamps to entry 199, which holds
            // 911; 911 × 255 / 4095 ≈ 56.7, which rounds to 57. In the next case, entry 180 holds
            // 1215, which gives ≈ 75.7 and rounds to 76.
            Assert.Equal(57, lut.MapValue(400, 4095));
            // A value above the caller's range still indexes the table: entry 180.
            Assert.Equal(76, lut.MapValue(280, 255));
        }

        [Fact]
        public void ShapeCurvesTheScaledValueAndNeitherScalesLinearly()
        {
            DcmDataset shaped = new DcmDataset();
            shaped.AddElementWithValue(DicomTags.PresentationLUTShape, Module.t<string>(2446270899u));
            // With neither a LUT nor a shape, 2048 of 4095 scales linearly to 127.5, which rounds
            // to 128. The shape named by the Module string gives 62 instead.
            Assert.Equal(62, new PresentationLutReader(null, shaped).MapValue(2048, 4095));
            Assert.Equal(128, new PresentationLutReader(null, new DcmDataset()).MapValue(2048, 4095));
        }

        [Fact]
        public void DescriptorWithoutThreeValuesThrows()
        {
            // A descriptor with only two values makes the constructor throw.
            Assert.Throws<InvalidOperationException>(() => Table("256\\100"));
        }
    }
}
