// Stand-in for UnityEngine.TextAsset (Unity engine): a text file loaded with Resources.Load.
namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly string _text;
		private readonly byte[] _bytes;

		internal TextAsset(string name, string text, byte[] bytes)
		{
			this.name = name;
			_text = text;
			_bytes = bytes;
		}

		public string text
		{
			get { return _text; }
		}

		public byte[] bytes
		{
			get { return _bytes; }
		}

		public override string ToString()
		{
			return _text;
		}
	}
}
