// Stand-in for the coloring rule collections of NLog's Windows Forms rich-text-box target,
// which the NLog package used here does not ship. Written from their callers.
using System.Collections.ObjectModel;

namespace NLog.Targets
{
    /// <summary>
    /// Row coloring rules, checked in order.
    /// </summary>
    public class RichTextBoxRowColoringRuleCollection : Collection<RichTextBoxRowColoringRule>
    {
    }

    /// <summary>
    /// Word coloring rules.
    /// </summary>
    public class RichTextBoxWordColoringRuleCollection : Collection<RichTextBoxWordColoringRule>
    {
    }
}
