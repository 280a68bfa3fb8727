// Stand-in for UnityEngine.TextAsset (Unity engine): a text file loaded with Resources.Load.
namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly string _text;

		internal TextAsset(string name, string text)
		{
			this.name = name;
			_text = text;
		}

		public string text
		{
			get { return _text; }
		}
	}
}
