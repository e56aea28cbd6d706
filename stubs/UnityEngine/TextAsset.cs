// A stand-in for the game engine's API (UnityEngine.TextAsset): a text file served by Resources.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] m_bytes;
		string m_text;

		public TextAsset() : this(string.Empty) { }

		public TextAsset(string text)
		{
			m_text = text;
			m_bytes = Encoding.UTF8.GetBytes(text);
		}

		internal TextAsset(byte[] bytes)
		{
			m_bytes = bytes;
			m_text = new UTF8Encoding(false).GetString(bytes);
			if (m_text.Length > 0 && m_text[0] == '\uFEFF') m_text = m_text.Substring(1);
		}

		public string text => m_text;

		public override string ToString() => m_text;
	}
}
