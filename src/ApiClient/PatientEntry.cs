/*
 * Holds a merged patient record, a patient key and a review flag, all fixed once constructed. The
 * constructor replaces a null record with an empty TaggedRecord and a null key with an empty
 * string, so neither property is null afterwards.
 */
namespace ApiClient
{
    public sealed class PatientEntry
    {
        private TaggedRecord _patient;
        private string _patientKey;
        private bool _needsReview;

        public PatientEntry(TaggedRecord patient, string patientKey, bool needsReview)
        {
            Patient = patient ?? new TaggedRecord(string.Empty, string.Empty, string.Empty);
            PatientKey = patientKey ?? string.Empty;
            NeedsReview = needsReview;
        }

        public TaggedRecord Patient
        {
            get { return _patient; }
            // Setters are private, so values change only through the constructor.
            private set { _patient = value; }
        }

        public string PatientKey
        {
            get { return _patientKey; }
            private set { _patientKey = value; }
        }

        public bool NeedsReview
        {
            get { return _needsReview; }
            private set { _needsReview = value; }
        }

        /// <summary>
        /// Completeness depends only on the record having a name and a birth date. NeedsReview is a separate flag.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                if (Patient != null)
                    return Patient.HasNameAndBirthDate;
                return false;
            }
        }
    }
}
