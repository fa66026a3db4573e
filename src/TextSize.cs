/*
 * Wraps a TextMesh's text to a width in world units. It measures character widths by rendering
 * probe strings into the same TextMesh and caches them per character. It packs words greedily into
 * lines and can pad full lines with extra spaces to justify them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public class TextSize {

	protected TextMesh textMesh;
	protected Dictionary<char, float> charWidths = new Dictionary<char, float>();

	public TextSize( TextMesh tm )
	{
		textMesh = tm;
	}

	public void FitToWidth( float wantedWidth, bool removeLineBreaks, bool removeSingleLineBreaks, int leaveFirstNbreaks, bool justifyLines, bool scaleChanged )
	{
		if (scaleChanged) charWidths.Clear();

		// The text is read first because each Measure overwrites textMesh.text; the wrapped result
		// is written back only at the end.
		string text = textMesh.text;
		if ((removeLineBreaks || removeSingleLineBreaks) && !MUI_setup_LineBreak.dontRemoveLineBreaks)
			text = RemoveLineBreaks(text, removeLineBreaks, leaveFirstNbreaks);

		float spaceWidth = GetCharWidth(' ');
		StringBuilder result = new StringBuilder();
		foreach (string paragraph in text.Split('\n')) {
			if (result.Length > 0) result.Append('\n');
			List<string> line = new List<string>();
			float lineWidth = 0;
			foreach (string word in paragraph.Split(' ')) {
				float wordWidth = GetTextWidth(word);
				if (line.Count > 0 && lineWidth+spaceWidth+wordWidth > wantedWidth+0.0001f) {
					// For example, with a width of 10, a line of 8.5 and a space of 0.5,
					// (10-8.5)/0.5 gives 3 extra spaces. A paragraph's last line is never
					// justified.
					AppendLine(result, line, justifyLines ? (int)((wantedWidth-lineWidth)/spaceWidth+0.0001f) : 0);
					result.Append('\n');
					line.Clear();
					lineWidth = 0;
				}
				lineWidth += (line.Count > 0 ? spaceWidth : 0) + wordWidth;
				line.Add(word);
			}
			AppendLine(result, line, 0);
		}
		textMesh.text = result.ToString();
	}

	protected string RemoveLineBreaks( string text, bool all, int leaveFirstNbreaks )
	{
		StringBuilder result = new StringBuilder();
		int breaks = 0;
		for (int i=0; i<text.Length; ) {
			int run = 0;
			while (i+run < text.Length && text[i+run] == '\n') run++;
			if (run == 0) {
				result.Append(text[i++]);
				continue;
			}
			breaks++;
			if (breaks > leaveFirstNbreaks && (all || run == 1)) result.Append(' ');
			else result.Append('\n', run);
			i += run;
		}
		return result.ToString();
	}

	protected void AppendLine( StringBuilder result, List<string> words, int extraSpaces )
	{
		for (int i=0; i<words.Count; i++) {
			// The extra spaces are spread over the gaps, and earlier gaps take the remainder, so 3
			// extras over 2 gaps give gaps of 3 and 2 spaces. A one-word line has no gaps, so it
			// never divides by zero.
			if (i > 0) result.Append(' ', 1 + extraSpaces/(words.Count-1) + (i <= extraSpaces%(words.Count-1) ? 1 : 0));
			result.Append(words[i]);
		}
	}

	protected float GetTextWidth( string txt )
	{
		float sum = 0;
		foreach (char c in txt) sum += GetCharWidth(c);
		return sum;
	}

	protected float GetCharWidth( char c )
	{
		float width;
		if (!charWidths.TryGetValue(c, out width)) {
			// Measuring between brackets and then subtracting the brackets alone gives the advance
			// of c, and this works for a space too.
			width = Measure("[" + c + "]") - Measure("[]");
			charWidths.Add(c, width);
		}
		return width;
	}

	protected float Measure( string txt )
	{
		textMesh.text = txt;
		return textMesh.renderer.bounds.size.x;
	}
}
