namespace ApiClient
{
    /// <summary>
    /// A print session's page reservation. Title is the reservation id; an enabled entry is
    /// settled already, so there is nothing to commit or release for it.
    /// </summary>
    public class ConfigEntry
    {
        public static readonly ConfigEntry Empty = new ConfigEntry(string.Empty, true);

        public ConfigEntry(string title, bool isEnabled)
        {
            Title = title ?? string.Empty;
            IsEnabled = isEnabled;
        }

        public string Title { get; private set; }

        public bool IsEnabled { get; private set; }
    }
}
