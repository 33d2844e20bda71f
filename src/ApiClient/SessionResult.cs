namespace ApiClient
{
    /// <summary>
    /// The answer to a print session: the reservation id is the entry's Title, and an offline
    /// session, counted against the cached licence, is settled already.
    /// </summary>
    public sealed class SessionResult : ConfigEntry
    {
        public SessionResult(string reservationId, int pages, string endpoint, string serviceName, bool offline, string detail)
            : base(reservationId, offline)
        {
            Pages = pages;
            Endpoint = endpoint ?? string.Empty;
            ServiceName = serviceName ?? string.Empty;
            Detail = detail ?? string.Empty;
        }

        public int Pages { get; private set; }

        public string Endpoint { get; private set; }

        public string ServiceName { get; private set; }

        public string Detail { get; private set; }
    }
}
