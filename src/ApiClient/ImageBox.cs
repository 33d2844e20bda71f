/*
 * Wraps a DICOM dataset holding one Basic Grayscale or Color Image Box for printing. Each property
 * reads its tag from the dataset. When the tag is absent, it returns a fallback taken either from
 * the shared PrintDefaults or from a fixed value. Setters write the tag through
 * AddElementWithValue. ImageSequenceDataset chooses the color or grayscale image sequence by class
 * UID and exposes the dataset of its first item. Duplicate builds a new box over a cloned dataset
 * and reuses the same defaults and UIDs.
 */
using System.Collections.Generic;

using Dicom.Data;

namespace ApiClient
{
    public class ImageBox
    {
        // The two supported SOP classes for Basic Grayscale/Color Image Box modules.
        public static readonly DicomUID ColorImageBoxClass = DicomUID.BasicColorImageBoxSOPClass;
        public static readonly DicomUID GrayscaleImageBoxClass = DicomUID.BasicGrayscaleImageBoxSOPClass;

        // Private fields
        private PrintDefaults _defaults;
        private DicomUID _classUid;
        private DicomUID _instanceUid;
        private DcmDataset _dataset;

        // Constructors
        public ImageBox(PrintDefaults defaults, DicomUID classUid, DicomUID instanceUid)
        {
            _defaults = defaults;
            _classUid = classUid;
            _instanceUid = instanceUid;
            // A new box starts with an empty implicit VR little endian dataset, so every getter
            // returns its fallback until the matching setter runs.
            _dataset = CreateDataset(DicomTransferSyntax.ImplicitVRLittleEndian);
        }
        public ImageBox(PrintDefaults defaults, DicomUID classUid, DicomUID instanceUid, DcmDataset dataset)
        {
            _defaults = defaults;
            _classUid = classUid;
            _instanceUid = instanceUid;
            // The given dataset is stored as is rather than replaced by a new one; Duplicate
            // relies on this to hand in its clone.
            _dataset = dataset;
        }

        // Properties
        public DicomUID ClassUid { get { return _classUid; } }
        public DicomUID InstanceUid { get { return _instanceUid; } }
        public DcmDataset Dataset { get { return _dataset; } }
        public DcmDataset ImageSequenceDataset
        {
            get
            {
                DcmItemSequence sequence = null;
                // Any class UID other than the color one selects the grayscale sequence.
                if (_classUid == ColorImageBoxClass)
                    sequence = GetSequence(_dataset, DicomTags.BasicColorImageSequence);
                else
                    sequence = GetSequence(_dataset, DicomTags.BasicGrayscaleImageSequence);

                // Only the first item is returned. A missing or empty sequence yields null, which
                // callers must handle.
                if (sequence != null && GetSequenceItems(sequence).Count > 0)
                    return GetItemDataset(GetSequenceItems(sequence)[0]);

                return null;
            }
        }

        public ushort ImageBoxPosition
        {
            // Without a stored position the box reports position 1.
            get { return GetUInt16Value(_dataset, DicomTags.ImageBoxPosition, 1); }
            set { SetUInt16Value(_dataset, DicomTags.ImageBoxPosition, value); }
        }
        public string Polarity
        {
            // Like the position, requested size and decimate/crop properties, this falls back to a
            // fixed value rather than to the print defaults.
            get { return GetStringValue(_dataset, DicomTags.Polarity, Module.r<string>(3177887045u)); }
            set { SetStringValue(_dataset, DicomTags.Polarity, value); }
        }
        public string MagnificationType
        {
            get { return GetStringValue(_dataset, DicomTags.MagnificationType, _defaults.MagnificationType); }
            set { SetStringValue(_dataset, DicomTags.MagnificationType, value); }
        }
        public string SmoothingType
        {
            get { return GetStringValue(_dataset, DicomTags.SmoothingType, _defaults.SmoothingType); }
            set { SetStringValue(_dataset, DicomTags.SmoothingType, value); }
        }
        public ushort MinDensity
        {
            get { return GetUInt16Value(_dataset, DicomTags.MinDensity, _defaults.MinDensity); }
            set { SetUInt16Value(_dataset, DicomTags.MinDensity, value); }
        }
        public ushort MaxDensity
        {
            get { return GetUInt16Value(_dataset, DicomTags.MaxDensity, _defaults.MaxDensity); }
            set { SetUInt16Value(_dataset, DicomTags.MaxDensity, value); }
        }
        public string ConfigurationInformation
        {
            get { return GetStringValue(_dataset, DicomTags.ConfigurationInformation, _defaults.ConfigurationInformation); }
            set { SetStringValue(_dataset, DicomTags.ConfigurationInformation, value); }
        }
        public double RequestedImageSize
        {
            // A stored zero and a missing tag both read as 0.0, so callers cannot tell them apart
            // from this value.
            get { return GetDoubleValue(_dataset, DicomTags.RequestedImageSize, 0.0); }
            set { SetDoubleValue(_dataset, DicomTags.RequestedImageSize, value); }
        }
        public string RequestedDecimateCropBehavior
        {
            get { return GetStringValue(_dataset, DicomTags.RequestedDecimateCropBehavior, Module.q<string>(3635732278u)); }
            set { SetStringValue(_dataset, DicomTags.RequestedDecimateCropBehavior, value); }
        }

        // Methods
        public ImageBox Duplicate()
        {
            // The copy shares the defaults object and both UIDs with this box; only the dataset is
            // cloned.
            return new ImageBox(_defaults, ClassUid, InstanceUid, CloneDataset(Dataset));
        }

        /// <summary>
        /// These wrappers pass straight through to the dataset API. The setters return
        /// AddElementWithValue's result, which the property setters discard.
        /// </summary>
        internal static DcmDataset CreateDataset(DicomTransferSyntax syntax) { return new DcmDataset(syntax); }
        internal static DcmItemSequence GetSequence(DcmDataset dataset, DicomTag tag) { return dataset.GetSQ(tag); }
        internal static System.Collections.Generic.IList<DcmItemSequenceItem> GetSequenceItems(DcmItemSequence sequence) { return sequence.SequenceItems; }
        internal static DcmDataset GetItemDataset(DcmItemSequenceItem item) { return item.Dataset; }
        internal static ushort GetUInt16Value(DcmDataset dataset, DicomTag tag, ushort defaultValue) { return dataset.GetUInt16(tag, defaultValue); }
        internal static bool SetUInt16Value(DcmDataset dataset, DicomTag tag, ushort value) { return dataset.AddElementWithValue(tag, value); }
        internal static string GetStringValue(DcmDataset dataset, DicomTag tag, string defaultValue) { return dataset.GetString(tag, defaultValue); }
        internal static bool SetStringValue(DcmDataset dataset, DicomTag tag, string value) { return dataset.AddElementWithValue(tag, value); }
        internal static double GetDoubleValue(DcmDataset dataset, DicomTag tag, double defaultValue) { return dataset.GetDouble(tag, defaultValue); }
        internal static bool SetDoubleValue(DcmDataset dataset, DicomTag tag, double value) { return dataset.AddElementWithValue(tag, value); }
        internal static DcmDataset CloneDataset(DcmDataset dataset) { return dataset.Clone(); }
    }
}
