using System.Collections.Generic;

namespace ApiClient
{
    internal sealed class RecordFinder
    {
        private readonly PatientEntryBuilder matcher;

        /// <summary>
        /// 어댑터를 초기화합니다.
        /// </summary>
        public RecordFinder()
            : this(new PatientEntryBuilder())
        {
        }

        /// <summary>
        /// 어댑터를 초기화합니다.
        /// </summary>
        internal RecordFinder(PatientEntryBuilder recordMatcher)
        {
            matcher = recordMatcher ?? new PatientEntryBuilder();
        }

        public PatientEntry FindRecord(FilmSessionManager session, System.Collections.Generic.IList<PrintDefaults> filmBoxes)
        {
            // A result is returned as-is only when it is non-null, has a name and a birth date,
            // and reports success.
            PatientEntry result = matcher.BuildEntry(session, filmBoxes);
            if (result != null && result.IsComplete && !result.NeedsReview)
            {
                return result;
            }

            // Otherwise the matched record is kept when present, and an all-empty record is used
            // only when there is none.
            var record = (result != null ? result.Patient : null) ?? new TaggedRecord(string.Empty, string.Empty, string.Empty);

            return new PatientEntry(record, Module.p<string>(1949759320u), true);
        }
    }
}
