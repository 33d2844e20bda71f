using System.Collections.Generic;

namespace ApiClient
{
    internal sealed class RecordFinder
    {
        private readonly RecordMatcher matcher;

        /// <summary>
        /// 어댑터를 초기화합니다.
        /// </summary>
        public RecordFinder()
            : this(new RecordMatcher())
        {
        }

        /// <summary>
        /// 어댑터를 초기화합니다.
        /// </summary>
        internal RecordFinder(RecordMatcher recordMatcher)
        {
            matcher = recordMatcher ?? new RecordMatcher();
        }

        public FindResult FindRecord(RecordQuery query, System.Collections.Generic.IList<SourceRecord> records)
        {
            // A result is returned as-is only when it is non-null, has a stamp, and reports
            // success.
            FindResult result = matcher.Match(query, records);
            if (result != null && result.HasStamp && result.Succeeded)
            {
                return result;
            }

            // Otherwise the matched record is kept when present, and an all-empty record is used
            // only when there is none.
            var record = (result != null ? result.Record : null) ?? new TaggedRecord(string.Empty, string.Empty, string.Empty);

            return new FindResult(record, Module.p<string>(1949759320u), true);
        }
    }
}
