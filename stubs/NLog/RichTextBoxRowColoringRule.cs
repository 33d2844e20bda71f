// Stand-in for the row coloring rule of NLog's Windows Forms rich-text-box target,
// which the NLog package used here does not ship. Written from its callers.
using System.Drawing;
using NLog.Conditions;
using NLog.Config;

namespace NLog.Targets
{
    /// <summary>
    /// Colours a whole row when its condition holds for the log event.
    /// </summary>
    [NLogConfigurationItem]
    public class RichTextBoxRowColoringRule
    {
        private static readonly RichTextBoxRowColoringRule DefaultRule =
            new RichTextBoxRowColoringRule("true", "Empty", "Empty");

        public RichTextBoxRowColoringRule()
            : this(null, "Empty", "Empty", FontStyle.Regular)
        {
        }

        public RichTextBoxRowColoringRule(string condition, string fontColor, string backColor)
            : this(condition, fontColor, backColor, FontStyle.Regular)
        {
        }

        public RichTextBoxRowColoringRule(string condition, string fontColor, string backColor, FontStyle style)
        {
            Condition = condition == null ? null : ConditionParser.ParseExpression(condition);
            FontColor = fontColor;
            BackgroundColor = backColor;
            Style = style;
        }

        /// <summary>
        /// The rule that matches every event and changes no colour.
        /// </summary>
        public static RichTextBoxRowColoringRule Default
        {
            get { return DefaultRule; }
        }

        [RequiredParameter]
        public ConditionExpression Condition { get; set; }

        public string FontColor { get; set; }

        public string BackgroundColor { get; set; }

        public FontStyle Style { get; set; }

        /// <summary>
        /// True only when the condition evaluates to the boolean true for the event.
        /// </summary>
        public bool CheckCondition(LogEventInfo logEvent)
        {
            if (Condition == null)
            {
                return false;
            }
            object result = Condition.Evaluate(logEvent);
            return result is bool && (bool)result;
        }
    }
}
