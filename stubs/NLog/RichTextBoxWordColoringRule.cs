// Stand-in for the word coloring rule of NLog's Windows Forms rich-text-box target,
// which the NLog package used here does not ship. Written from its callers.
using NLog.Config;

namespace NLog.Targets
{
    /// <summary>
    /// A rule for colouring words inside a row; the target only holds a collection of them.
    /// </summary>
    [NLogConfigurationItem]
    public class RichTextBoxWordColoringRule
    {
    }
}
