using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace LogViewer
{
	/// <summary>
	/// Add support for Rich Text Box, which can have additional text formatting.
	/// </summary>
	[Target("DicomRichTextBox")]
	public sealed class DicomRichTextBoxTarget : TargetWithLayout
	{
		private RichTextBox _richTextBox;
		/// <summary>
		/// Caps the character count; once TextLength exceeds it, the oldest text is cut back.
		/// </summary>
		private int _maxLength = 1048576;
		private bool _useDefaultRowColoringRules;
		private RichTextBoxRowColoringRuleCollection _rowColoringRules = new RichTextBoxRowColoringRuleCollection();
		private RichTextBoxWordColoringRuleCollection _wordColoringRules = new RichTextBoxWordColoringRuleCollection();

		/// <summary>
		/// Shared by every instance and checked only when UseDefaultRowColoringRules is set and no
		/// configured rule matched; the first match in list order wins.
		/// </summary>
		private static RichTextBoxRowColoringRuleCollection _defaultRowColoringRules =
			new RichTextBoxRowColoringRuleCollection
			{
				new RichTextBoxRowColoringRule("level == LogLevel.Fatal", "White", "DarkRed"),
				new RichTextBoxRowColoringRule("level == LogLevel.Error", "Red", "NoChange"),
				new RichTextBoxRowColoringRule("level == LogLevel.Warn", "Orange", "NoChange"),
				new RichTextBoxRowColoringRule("level == LogLevel.Info", "PaleGreen", "NoChange"),
				new RichTextBoxRowColoringRule("level == LogLevel.Debug", "Gray", "NoChange"),
				new RichTextBoxRowColoringRule("level == LogLevel.Trace", "DarkGray", "NoChange"),
			};

		/// <summary>
		/// Initializes a new instance of the <see cref="DicomRichTextBoxTarget" /> class.
		/// </summary>
		public DicomRichTextBoxTarget()
		{
		}

		/// <summary>
		/// Gets or sets the rich text box that receives the log output.
		/// </summary>
		public RichTextBox Editor
		{
			get { return _richTextBox; }
			set { _richTextBox = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the built-in row coloring rules are used when no rule matches.
		/// </summary>
		[DefaultValue(false)]
		public bool UseDefaultRowColoringRules
		{
			get { return _useDefaultRowColoringRules; }
			set { _useDefaultRowColoringRules = value; }
		}

		/// <summary>
		/// Gets the collection of row coloring rules.
		/// </summary>
		[ArrayParameter(typeof(RichTextBoxRowColoringRule), "row-coloring")]
		public RichTextBoxRowColoringRuleCollection RowColoringRules { get { return _rowColoringRules; } }

		/// <summary>
		/// Gets the collection of word coloring rules.
		/// </summary>
		[ArrayParameter(typeof(RichTextBoxWordColoringRule), "word-coloring")]
		public RichTextBoxWordColoringRuleCollection WordColoringRules { get { return _wordColoringRules; } }

		[DllImport("User32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr h, uint msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Called when log event is written.
		/// </summary>
		/// <param name="logEvent">The event to write.</param>
		protected override void Write(LogEventInfo logEvent)
		{
			string logMessage = this.Layout.Render(logEvent);
			RichTextBoxRowColoringRule matchingRule = null;

			// Configured rules take priority, and only the first matching rule colours the row.
			foreach (RichTextBoxRowColoringRule rule in RowColoringRules)
			{
				if (rule.CheckCondition(logEvent))
				{
					matchingRule = rule;
					break;
				}
			}

			if (UseDefaultRowColoringRules && matchingRule == null)
			{
				foreach (RichTextBoxRowColoringRule rule in _defaultRowColoringRules)
				{
					if (rule.CheckCondition(logEvent))
					{
						matchingRule = rule;
						break;
					}
				}
			}
			// Falls back to the library's default rule so AppendTextBox always receives a non-null
			// rule.
			if (matchingRule == null)
			{
				matchingRule = RichTextBoxRowColoringRule.Default;
			}

			UpdateTextBox(logMessage, matchingRule);

		}

		private void UpdateTextBox(string logMessage, RichTextBoxRowColoringRule rule)
		{
			// if richTextBox is null no action
			if (this._richTextBox != null)
				_richTextBox.Invoke(new ColoredAppendHandler(AppendTextBox), _richTextBox, logMessage, rule);
		}

		private delegate void ColoredAppendHandler(RichTextBox rtbx, string logMessage,
												RichTextBoxRowColoringRule rule);

		private void AppendTextBox(RichTextBox rtbx, string logMessage, RichTextBoxRowColoringRule rule)
		{
			int initLen = rtbx.TextLength;
            // Placing the caret at the end makes the selection formatting below apply to the
            // appended text.
            rtbx.SelectionStart = initLen;

			// highlight row
			rtbx.SelectionBackColor = StringToRtfColor(rule.BackgroundColor, rtbx.BackColor);
			rtbx.SelectionColor = StringToRtfColor(rule.FontColor, rtbx.ForeColor);
			// Each row takes the rule's style, whatever the style of the row before it.
			rtbx.SelectionFont = new Font(rtbx.SelectionFont, rule.Style);

			rtbx.AppendText(logMessage + "\n");

			int textLength = rtbx.TextLength;
			// check if maximum number of characters have been exceeded
			if (textLength > _maxLength)
			{
				// The box is left read-only after trimming, whatever its state was before.
				rtbx.ReadOnly = false;
				// Delete the specified number of characters from the start of the RichTextBox control
				rtbx.Select(0, textLength - (int)(_maxLength * 0.8) /*keep some lines*/);
				// Replace the selected text with an empty string
				rtbx.SelectedText = "";
				rtbx.ReadOnly = true;
			}

			ScrollToEnd(rtbx);
		}

		private Color StringToRtfColor(string name, Color defaultColor)
		{
            // "NoChange" keeps the box's own colour; unknown names do the same, because FromName
            // then yields a colour that is not a known colour.
            if (name == "NoChange")
				return defaultColor;

			Color c = Color.FromName(name);

			if (!c.IsKnownColor)
				return defaultColor;

			return c;
		}

		private void ScrollToEnd(RichTextBox rtbx)
		{
			// Sends WM_VSCROLL (0x115) with SB_BOTTOM (7) to scroll the view to the last line.
			SendMessage(rtbx.Handle, 0x115, new IntPtr(7), new IntPtr(0));
		}
	}
}
