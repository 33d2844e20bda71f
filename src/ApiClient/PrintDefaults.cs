/*
 * Wraps a film box's DICOM dataset. The constructor makes one ImageBox for each position the Image
 * Display Format allows, numbered from 1. The properties read film-level attributes from the
 * dataset on each access, giving an empty string or 0 where an attribute is absent.
 * CountImageBoxes turns the format string into that count and falls back to a single box for any
 * format it cannot read.
 */
using System.Collections.Generic;

using Dicom.Data;

namespace ApiClient
{
    /// <summary>
    /// A Basic Film Box over its DICOM dataset. Its image boxes are made when it is created, as
    /// many as its Image Display Format holds, and their values fall back to the film box's.
    /// </summary>
    public class PrintDefaults
    {
        public PrintDefaults(DicomUID instanceUid, DcmDataset dataset, DicomUID imageBoxClass)
        {
            InstanceUid = instanceUid;
            Dataset = dataset;
            ImageBoxes = new List<ImageBox>();
            // The count is read from the dataset as created. A later N-SET that changes Image
            // Display Format adds or removes no boxes.
            int count = CountImageBoxes(ImageDisplayFormat);
            for (int i = 0; i < count; i++)
            {
                ImageBox box = new ImageBox(this, imageBoxClass, DicomUID.Generate());
                // Positions start at 1, so STANDARD\2,3 gives six boxes numbered 1 to 6.
                box.ImageBoxPosition = (ushort)(i + 1);
                ImageBoxes.Add(box);
            }
        }

        public DicomUID InstanceUid { get; private set; }

        public DcmDataset Dataset { get; private set; }

        public IList<ImageBox> ImageBoxes { get; private set; }

        public string ImageDisplayFormat { get { return Dataset.GetString(DicomTags.ImageDisplayFormat, string.Empty); } }

        public string FilmOrientation { get { return Dataset.GetString(DicomTags.FilmOrientation, string.Empty); } }

        public string BorderDensity { get { return Dataset.GetString(DicomTags.BorderDensity, string.Empty); } }

        public string MagnificationType { get { return Dataset.GetString(DicomTags.MagnificationType, string.Empty); } }

        public string SmoothingType { get { return Dataset.GetString(DicomTags.SmoothingType, string.Empty); } }

        public ushort MinDensity { get { return Dataset.GetUInt16(DicomTags.MinDensity, 0); } }

        public ushort MaxDensity { get { return Dataset.GetUInt16(DicomTags.MaxDensity, 0); } }

        public string ConfigurationInformation { get { return Dataset.GetString(DicomTags.ConfigurationInformation, string.Empty); } }

        public ushort Illumination { get { return Dataset.GetUInt16(DicomTags.Illumination, 0); } }

        public ushort ReflectedAmbientLight { get { return Dataset.GetUInt16(DicomTags.ReflectedAmbientLight, 0); } }

        public string PresentationLutShape { get { return Dataset.GetString(DicomTags.PresentationLUTShape, string.Empty); } }

        public DcmItemSequence PresentationLutSequence { get { return Dataset.GetSQ(DicomTags.PresentationLUTSequence); } }

        public DcmItemSequence ReferencedPresentationLutSequence { get { return Dataset.GetSQ(DicomTags.ReferencedPresentationLUTSequence); } }

        /// <summary>
        /// PS3.3 C.13.5: STANDARD\C,R holds C × R boxes; ROW\a,b,.. and COL\a,b,.. hold the sum
        /// of their counts. Any other format holds one box.
        /// </summary>
        internal static int CountImageBoxes(string format)
        {
            string[] parts = (format ?? string.Empty).Split('\\');
            // A string without exactly one backslash, such as an empty one or a bare STANDARD,
            // holds one box.
            if (parts.Length != 2)
                return 1;

            string[] counts = parts[1].Split(',');
            int total = 0;
            int product = 1;
            foreach (string count in counts)
            {
                int value;
                // Any count that is not a whole number of at least 1 makes the whole format one
                // box, as in STANDARD\2,x or ROW\0,3.
                if (!int.TryParse(count.Trim(), out value) || value < 1)
                    return 1;
                // Both sum and product are kept because the kind, read afterwards, chooses between
                // them. ROW\2,1,3 gives 2+1+3 = 6, while STANDARD\2,3 gives 2×3 = 6.
                total += value;
                product *= value;
            }

            // Spaces and letter case around the kind are ignored, so "row\1,2" counts as ROW and
            // gives 3.
            string kind = parts[0].Trim().ToUpperInvariant();
            // STANDARD needs exactly two counts, columns then rows. STANDARD\2,3,4 falls through
            // to one box.
            if (kind == "STANDARD" && counts.Length == 2)
                return product;
            if (kind == "ROW" || kind == "COL")
                return total;
            return 1;
        }
    }
}
