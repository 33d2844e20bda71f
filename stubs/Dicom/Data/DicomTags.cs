// Stand-in for the DICOM library (mDCM-style API) that this project was built against,
// written from its callers.
using System.Collections.Generic;

namespace Dicom.Data
{
    // Known tags and the private data dictionary (tag -> VR, per DICOM PS3.6).
    // To add a tag, add one Define line; the dictionary must stay declared first.
    public static class DicomTags
    {
        /// <summary>
        /// Holds only the tags defined below, whereas the library carries the full PS3.6
        /// dictionary, so any other standard tag, such as (0008,0060), reports VR UN here.
        /// </summary>
        private static readonly Dictionary<uint, string> _vrs = new Dictionary<uint, string>();

        // Command group (PS3.7 E.1).
        public static readonly DicomTag CommandGroupLength = Define(0x0000, 0x0000, "UL");
        public static readonly DicomTag AffectedSOPClassUID = Define(0x0000, 0x0002, "UI");
        public static readonly DicomTag RequestedSOPClassUID = Define(0x0000, 0x0003, "UI");
        public static readonly DicomTag CommandField = Define(0x0000, 0x0100, "US");
        public static readonly DicomTag MessageID = Define(0x0000, 0x0110, "US");
        public static readonly DicomTag MessageIDBeingRespondedTo = Define(0x0000, 0x0120, "US");
        public static readonly DicomTag CommandDataSetType = Define(0x0000, 0x0800, "US");
        public static readonly DicomTag Status = Define(0x0000, 0x0900, "US");
        public static readonly DicomTag ErrorComment = Define(0x0000, 0x0902, "LO");
        public static readonly DicomTag AffectedSOPInstanceUID = Define(0x0000, 0x1000, "UI");
        public static readonly DicomTag RequestedSOPInstanceUID = Define(0x0000, 0x1001, "UI");
        public static readonly DicomTag AttributeIdentifierList = Define(0x0000, 0x1005, "AT");
        public static readonly DicomTag ActionTypeID = Define(0x0000, 0x1008, "US");

        // Composite object identification.
        public static readonly DicomTag SOPClassUID = Define(0x0008, 0x0016, "UI");
        public static readonly DicomTag SOPInstanceUID = Define(0x0008, 0x0018, "UI");
        public static readonly DicomTag Manufacturer = Define(0x0008, 0x0070, "LO");
        public static readonly DicomTag ManufacturersModelName = Define(0x0008, 0x1090, "LO");
        public static readonly DicomTag ReferencedSOPClassUID = Define(0x0008, 0x1150, "UI");
        public static readonly DicomTag ReferencedSOPInstanceUID = Define(0x0008, 0x1155, "UI");

        // Patient.
        public static readonly DicomTag PatientsName = Define(0x0010, 0x0010, "PN");
        public static readonly DicomTag PatientID = Define(0x0010, 0x0020, "LO");
        public static readonly DicomTag PatientsBirthDate = Define(0x0010, 0x0030, "DA");

        // Image pixel and LUT.
        public static readonly DicomTag SamplesPerPixel = Define(0x0028, 0x0002, "US");
        public static readonly DicomTag PhotometricInterpretation = Define(0x0028, 0x0004, "CS");
        public static readonly DicomTag PlanarConfiguration = Define(0x0028, 0x0006, "US");
        public static readonly DicomTag Rows = Define(0x0028, 0x0010, "US");
        public static readonly DicomTag Columns = Define(0x0028, 0x0011, "US");
        public static readonly DicomTag BitsAllocated = Define(0x0028, 0x0100, "US");
        public static readonly DicomTag BitsStored = Define(0x0028, 0x0101, "US");
        public static readonly DicomTag HighBit = Define(0x0028, 0x0102, "US");
        public static readonly DicomTag PixelRepresentation = Define(0x0028, 0x0103, "US");
        public static readonly DicomTag LUTDescriptor = Define(0x0028, 0x3002, "US");
        public static readonly DicomTag LUTData = Define(0x0028, 0x3006, "OW");
        public static readonly DicomTag PixelData = Define(0x7FE0, 0x0010, "OW");

        // Basic film session.
        public static readonly DicomTag NumberOfCopies = Define(0x2000, 0x0010, "IS");
        public static readonly DicomTag PrintPriority = Define(0x2000, 0x0020, "CS");
        public static readonly DicomTag MediumType = Define(0x2000, 0x0030, "CS");
        public static readonly DicomTag FilmDestination = Define(0x2000, 0x0040, "CS");
        public static readonly DicomTag FilmSessionLabel = Define(0x2000, 0x0050, "LO");
        public static readonly DicomTag ReferencedFilmBoxSequence = Define(0x2000, 0x0500, "SQ");

        // Basic film box.
        public static readonly DicomTag ImageDisplayFormat = Define(0x2010, 0x0010, "ST");
        public static readonly DicomTag AnnotationDisplayFormatID = Define(0x2010, 0x0030, "CS");
        public static readonly DicomTag FilmOrientation = Define(0x2010, 0x0040, "CS");
        public static readonly DicomTag FilmSizeID = Define(0x2010, 0x0050, "CS");
        public static readonly DicomTag MagnificationType = Define(0x2010, 0x0060, "CS");
        public static readonly DicomTag SmoothingType = Define(0x2010, 0x0080, "CS");
        public static readonly DicomTag BorderDensity = Define(0x2010, 0x0100, "CS");
        public static readonly DicomTag EmptyImageDensity = Define(0x2010, 0x0110, "CS");
        public static readonly DicomTag MinDensity = Define(0x2010, 0x0120, "US");
        public static readonly DicomTag MaxDensity = Define(0x2010, 0x0130, "US");
        public static readonly DicomTag Trim = Define(0x2010, 0x0140, "CS");
        public static readonly DicomTag ConfigurationInformation = Define(0x2010, 0x0150, "ST");
        public static readonly DicomTag Illumination = Define(0x2010, 0x015E, "US");
        public static readonly DicomTag ReflectedAmbientLight = Define(0x2010, 0x0160, "US");
        public static readonly DicomTag ReferencedFilmSessionSequence = Define(0x2010, 0x0500, "SQ");
        public static readonly DicomTag ReferencedImageBoxSequence = Define(0x2010, 0x0510, "SQ");
        public static readonly DicomTag ReferencedBasicAnnotationBoxSequence = Define(0x2010, 0x0520, "SQ");

        // Image box.
        public static readonly DicomTag ImageBoxPosition = Define(0x2020, 0x0010, "US");
        public static readonly DicomTag Polarity = Define(0x2020, 0x0020, "CS");
        public static readonly DicomTag RequestedImageSize = Define(0x2020, 0x0030, "DS");
        public static readonly DicomTag RequestedDecimateCropBehavior = Define(0x2020, 0x0040, "CS");
        public static readonly DicomTag RequestedResolutionID = Define(0x2020, 0x0050, "CS");
        public static readonly DicomTag BasicGrayscaleImageSequence = Define(0x2020, 0x0110, "SQ");
        public static readonly DicomTag BasicColorImageSequence = Define(0x2020, 0x0111, "SQ");

        // Presentation LUT.
        public static readonly DicomTag PresentationLUTSequence = Define(0x2050, 0x0010, "SQ");
        public static readonly DicomTag PresentationLUTShape = Define(0x2050, 0x0020, "CS");
        public static readonly DicomTag ReferencedPresentationLUTSequence = Define(0x2050, 0x0500, "SQ");

        // Printer.
        public static readonly DicomTag PrinterStatus = Define(0x2110, 0x0010, "CS");
        public static readonly DicomTag PrinterStatusInfo = Define(0x2110, 0x0020, "CS");
        public static readonly DicomTag PrinterName = Define(0x2110, 0x0030, "LO");

        private static DicomTag Define(ushort group, ushort element, string vr)
        {
            DicomTag tag = new DicomTag(group, element);
            _vrs[tag.Card] = vr;
            return tag;
        }

        // VR of a tag: from the table, "UL" for any group length (gggg,0000), else "UN".
        internal static string LookupVR(DicomTag tag)
        {
            string vr;
            if (_vrs.TryGetValue(tag.Card, out vr))
                return vr;
            return tag.Element == 0x0000 ? "UL" : "UN";
        }
    }
}
