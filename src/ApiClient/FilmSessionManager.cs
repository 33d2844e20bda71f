using System.Collections.Generic;

using Dicom.Data;

namespace ApiClient
{
    /// <summary>
    /// A Basic Film Session over its DICOM dataset, with the film boxes created in it.
    /// </summary>
    public class FilmSessionManager
    {
        public FilmSessionManager(DicomUID instanceUid, DcmDataset dataset)
        {
            InstanceUid = instanceUid;
            Dataset = dataset;
            FilmBoxes = new List<PrintDefaults>();
        }

        public DicomUID InstanceUid { get; private set; }

        public DcmDataset Dataset { get; private set; }

        public List<PrintDefaults> FilmBoxes { get; private set; }

        public int NumberOfCopies
        {
            // One copy when the tag is absent.
            get { return Dataset.GetUInt16(DicomTags.NumberOfCopies, 1); }
        }
    }
}
