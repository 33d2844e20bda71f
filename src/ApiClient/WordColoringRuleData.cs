namespace ApiClient
{
	/// <summary>
	/// Describes a rule for coloring words in the log output.
	/// </summary>
	public sealed class WordColoringRuleData
	{
		/// <summary>
		/// Only this assembly can create instances, and the properties cannot be changed
		/// afterwards.
		/// </summary>
		internal WordColoringRuleData(bool ignoreCase, bool wholeWords, string fontColor, string backgroundColor, string style, string pattern, string condition)
		{
			IgnoreCase = ignoreCase;
			WholeWords = wholeWords;
			// Null inputs become empty strings, so none of the string properties is ever null.
			FontColor = fontColor ?? string.Empty;
			BackgroundColor = backgroundColor ?? string.Empty;
			Style = style ?? string.Empty;
			Pattern = pattern ?? string.Empty;
			Condition = condition ?? string.Empty;
		}

		public bool IgnoreCase { get; private set; }

		public bool WholeWords { get; private set; }

		public string FontColor { get; private set; }

		public string BackgroundColor { get; private set; }

		public string Style { get; private set; }

		public string Pattern { get; private set; }

		public string Condition { get; private set; }
	}
}
