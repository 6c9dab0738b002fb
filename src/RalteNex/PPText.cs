using System.Text;

namespace RalteNex
{
	/// <summary>
	/// Text helpers: the word form that goes with a number, word wrapping, blank checks.
	/// </summary>
	public static class PPText
	{
		/// <summary>
		/// The form of a word after the number: one (1, 21, 101...), few (2-4, 22-24...) or many (0, 5-20, 25-30...).
		/// </summary>
		public static string Decline(this int value, string one, string few, string many)
		{
			int form = FormOf(value);
			return form == 0 ? one : form == 1 ? few : many;
		}

		/// <summary>
		/// As Decline with three forms, but the numbers above 20 that end in one (21, 31...) or in two to four
		/// (22-24, 32-34...) take forms of their own, for languages where they differ from 1 and 2-4.
		/// </summary>
		public static string Decline(this int value, string one, string few, string many, string compoundOne, string compoundFew)
		{
			int form = FormOf(value);
			bool compound = value > 20 || value < -20;
			return form == 0 ? (compound ? compoundOne : one) : form == 1 ? (compound ? compoundFew : few) : many;
		}

		/// <summary>
		/// As Decline for an int; a fraction (1.5) takes the few form, as after a fractional number.
		/// </summary>
		public static string Decline(this float value, string one, string few, string many)
		{
			return value == (int)value ? Decline((int)value, one, few, many) : few;
		}

		static int FormOf(int value)
		{
			int n = value < 0 ? -value : value;
			int tens = n % 100;
			int units = n % 10;
			if (tens >= 11 && tens <= 14)
			{
				return 2;
			}
			return units == 1 ? 0 : units >= 2 && units <= 4 ? 1 : 2;
		}

		public static bool IsNullOrWhiteSpace(this string value)
		{
			return string.IsNullOrWhiteSpace(value);
		}

		public static string IfEmpty(this string value, string fallback)
		{
			return string.IsNullOrEmpty(value) ? fallback : value;
		}

		public static string IfWhiteSpace(this string value, string fallback)
		{
			return string.IsNullOrWhiteSpace(value) ? fallback : value;
		}

		/// <summary>
		/// Breaks the text into lines of at most width characters, at spaces; a longer word keeps a line to itself.
		/// </summary>
		public static string Wrap(this string text, int width)
		{
			return Wrap(text, width, false);
		}

		/// <summary>
		/// As Wrap, where rich text tags (&lt;color=...&gt;, &lt;/b&gt;...) take no width.
		/// </summary>
		public static string WrapRich(this string text, int width)
		{
			return Wrap(text, width, true);
		}

		static string Wrap(string text, int width, bool rich)
		{
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}
			var result = new StringBuilder(text.Length + 8);
			string[] lines = text.Split('\n');
			for (int l = 0; l < lines.Length; l++)
			{
				if (l > 0)
				{
					result.Append('\n');
				}
				int lineWidth = 0;
				bool lineStart = true;
				foreach (string word in lines[l].Split(' '))
				{
					int wordWidth = rich ? VisibleLength(word) : word.Length;
					if (!lineStart && lineWidth + 1 + wordWidth > width)
					{
						result.Append('\n');
						lineWidth = 0;
						lineStart = true;
					}
					if (!lineStart)
					{
						result.Append(' ');
						lineWidth++;
					}
					result.Append(word);
					lineWidth += wordWidth;
					lineStart = false;
				}
			}
			return result.ToString();
		}

		internal static int VisibleLength(string word)
		{
			int length = 0;
			bool inTag = false;
			foreach (char c in word)
			{
				if (c == '<')
				{
					inTag = true;
				}
				else if (c == '>' && inTag)
				{
					inTag = false;
				}
				else if (!inTag)
				{
					length++;
				}
			}
			return length;
		}
	}
}
