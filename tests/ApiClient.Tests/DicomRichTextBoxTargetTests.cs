/*
 * Logs one warning through a LogFactory built around the rich-text-box target, then checks the
 * text the box received and the colour it was written in.
 */
using System.Drawing;
using System.Windows.Forms;
using LogViewer;
using NLog;
using NLog.Config;
using Xunit;

namespace ApiClient.Tests
{
    public class DicomRichTextBoxTargetTests
    {
        [Fact]
        public void WarnLineLandsInTheBoxInTheWarningColour()
        {
            using (RichTextBox box = new RichTextBox())
            {
                // CreateControl forces the box's handle to exist before any text reaches it.
                box.CreateControl();
                DicomRichTextBoxTarget target = new DicomRichTextBoxTarget { Editor = box, UseDefaultRowColoringRules = true, Layout = "${message}" };
                LoggingConfiguration config = new LoggingConfiguration();
                config.AddRuleForAllLevels(target);
                new LogFactory(config).GetLogger("t").Warn("paper low");

                Assert.Equal("paper low\n", box.Text);
                // Selecting the first five characters, "paper", lets SelectionColor report the
                // colour they were written in.
                box.Select(0, 5);
                Assert.Equal(Color.Orange.ToArgb(), box.SelectionColor.ToArgb());
            }
        }
    }
}
