// Stand-in for the DICOM library (mDCM-style API) that this project was built against,
// written from its callers.
using System.Collections.Generic;

namespace Dicom.Data
{
    // A sequence (SQ) element: no value bytes, a list of item datasets instead.
    public class DcmItemSequence : DcmElement
    {
        private readonly List<DcmItemSequenceItem> _items = new List<DcmItemSequenceItem>();

        public DcmItemSequence(DicomTag tag)
            : base(tag, "SQ", null)
        {
        }

        public IList<DcmItemSequenceItem> SequenceItems
        {
            get { return _items; }
        }

        public void AddSequenceItem(DcmDataset dataset)
        {
            _items.Add(new DcmItemSequenceItem(dataset));
        }

        internal override DcmElement Clone()
        {
            DcmItemSequence copy = new DcmItemSequence(Tag);
            foreach (DcmItemSequenceItem item in _items)
                copy.AddSequenceItem(item.Dataset == null ? null : item.Dataset.Clone());
            return copy;
        }
    }

    public class DcmItemSequenceItem
    {
        private readonly DcmDataset _dataset;

        public DcmItemSequenceItem(DcmDataset dataset)
        {
            _dataset = dataset;
        }

        public DcmDataset Dataset
        {
            get { return _dataset; }
        }
    }
}
