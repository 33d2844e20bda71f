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
        }
    }
}
