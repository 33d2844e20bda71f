namespace ApiClient
{
    /// <summary>
    /// What the main window shows of the licence state: a caption, whether the state is in order,
    /// a header and footer text, and an action link with its label (Prefix) and URL (Suffix).
    /// </summary>
    public sealed class ViewOptions
    {
        public ViewOptions(string caption, bool isVisible, string header, string footer, string prefix, string suffix)
        {
            Caption = caption;
            IsVisible = isVisible;
            Header = header;
            Footer = footer;
            Prefix = prefix;
            Suffix = suffix;
        }

        public string Caption { get; private set; }

        public bool IsVisible { get; private set; }

        public string Header { get; private set; }

        public string Footer { get; private set; }

        public string Prefix { get; private set; }

        public string Suffix { get; private set; }
    }
}
