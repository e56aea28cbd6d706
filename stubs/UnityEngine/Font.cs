// A stand-in for the game engine's API (UnityEngine.Font, CharacterInfo, TextMesh, TextAnchor): plain text metrics,
// no glyphs are drawn. The stand-in font is monospaced: every glyph advances 0.6 of the size it is asked at
// (size 0 = the font's own fontSize, 16 unless set); a glyph is known once RequestCharactersInTexture asked for it.
// A TextMesh line is (characters x advance) wide and (size x lineSpacing) high, times characterSize / 10 world units.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum FontStyle
	{
		Normal = 0
	}

	public struct CharacterInfo
	{
		public int index;
		public int size;
		public FontStyle style;
		public int advance;
		public int glyphWidth;
		public int glyphHeight;
		public int bearing;
		public int minX;
		public int maxX;
		public int minY;
		public int maxY;
	}

	public class Font : Object
	{
		HashSet<long> m_requested = new HashSet<long>();

		public int fontSize = 16;

		public Font() { }

		internal int SizeOf(int size) => size > 0 ? size : fontSize;
		internal static int Advance(int size) => (int)Math.Round(size * 0.6f);

		static long Key(char c, int size, FontStyle style) => ((long)c << 32) | ((long)(size & 0xFFFFFF) << 8) | (long)style;

		public bool HasCharacter(char c) => c >= ' ' || c == '\t';

		public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal)
		{
			if (characters == null) return;
			int s = SizeOf(size);
			foreach (char c in characters)
			{
				if (HasCharacter(c)) m_requested.Add(Key(c, s, style));
			}
		}

		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
		{
			int s = SizeOf(size);
			info = new CharacterInfo();
			if (!m_requested.Contains(Key(ch, s, style))) return false;
			int adv = Advance(s);
			info.index = ch;
			info.size = size;
			info.style = style;
			info.advance = adv;
			info.glyphWidth = adv;
			info.glyphHeight = s;
			info.bearing = 0;
			info.minX = 0;
			info.maxX = adv;
			info.minY = 0;
			info.maxY = s;
			return true;
		}

		internal override Object CloneAsset()
		{
			Font copy = (Font)base.CloneAsset();
			copy.m_requested = new HashSet<long>(m_requested);
			return copy;
		}
	}

	public enum TextAnchor
	{
		UpperLeft = 0,
		MiddleCenter = 4,
		LowerLeft = 6
	}

	public class TextMesh : Component
	{
		public string text = "Hello World";
		public Font font;
		public int fontSize;
		public float characterSize = 1f;
		public float lineSpacing = 1f;
		public TextAnchor anchor = TextAnchor.UpperLeft;
		public float tabSize = 4f;
		public bool richText = true;
		public Color color = Color.white;

		// the text with rich-text tags taken out when richText is on
		internal string PlainText
		{
			get
			{
				string t = text ?? string.Empty;
				if (!richText) return t;
				var sb = new StringBuilder();
				int i = 0;
				while (i < t.Length)
				{
					if (t[i] == '<')
					{
						int close = t.IndexOf('>', i);
						if (close > i && IsTag(t.Substring(i + 1, close - i - 1)))
						{
							i = close + 1;
							continue;
						}
					}
					sb.Append(t[i]);
					i++;
				}
				return sb.ToString();
			}
		}

		static bool IsTag(string inner)
		{
			string s = inner.StartsWith("/") ? inner.Substring(1) : inner;
			return s == "b" || s == "i" || s.StartsWith("size") || s.StartsWith("color") || s.StartsWith("material") || s.StartsWith("quad");
		}

		// the text's box in the object's own space, placed by the anchor
		internal Bounds LocalBounds
		{
			get
			{
				int size = font != null ? font.SizeOf(fontSize) : (fontSize > 0 ? fontSize : 16);
				float adv = Font.Advance(size);
				string[] lines = PlainText.Split('\n');
				float widest = 0f;
				foreach (string line in lines)
				{
					float w = 0f;
					foreach (char c in line) w += c == '\t' ? adv * tabSize : adv;
					widest = Math.Max(widest, w);
				}
				float unit = characterSize / 10f;
				float width = widest * unit;
				float height = lines.Length * size * lineSpacing * unit;
				int col = (int)anchor % 3, row = (int)anchor / 3;
				float cx = col == 0 ? width / 2f : (col == 1 ? 0f : -width / 2f);
				float cy = row == 0 ? -height / 2f : (row == 1 ? 0f : height / 2f);
				return new Bounds(new Vector3(cx, cy, 0f), new Vector3(width, height, 0f));
			}
		}
	}
}
