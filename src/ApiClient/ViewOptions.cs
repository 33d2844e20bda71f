namespace ApiClient
{
    /// <summary>
    /// What the main window shows of the licence state: a caption, whether the state is in order,
    /// a header and footer text, and an action link with its label and URL.
    /// </summary>
    public sealed class ViewOptions
    {
        public ViewOptions(string caption, bool isVisible, string header, string footer, string actionLabel, string actionUrl)
        {
            Caption = caption;
            IsVisible = isVisible;
            Header = header;
            Footer = footer;
            ActionLabel = actionLabel;
            ActionUrl = actionUrl;
        }

        public string Caption { get; private set; }

        public bool IsVisible { get; private set; }

        public string Header { get; private set; }

        public string Footer { get; private set; }

        public string ActionLabel { get; private set; }

        public string ActionUrl { get; private set; }
    }
}
