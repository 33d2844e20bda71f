// Stand-in for the word coloring rule of NLog's Windows Forms rich-text-box target,
// which the NLog package used here does not ship. Written from its callers.
using System.Drawing;
using NLog.Config;

namespace NLog.Targets
{
    /// <summary>
    /// Describes text (a regular expression or plain text) to colour inside a row.
    /// </summary>
    [NLogConfigurationItem]
    public class RichTextBoxWordColoringRule
    {
        public RichTextBoxWordColoringRule()
        {
            FontColor = "Empty";
            BackgroundColor = "Empty";
        }

        public string Regex { get; set; }

        public string Text { get; set; }

        public bool WholeWords { get; set; }

        public bool IgnoreCase { get; set; }

        public string FontColor { get; set; }

        public string BackgroundColor { get; set; }

        public FontStyle Style { get; set; }
    }
}
