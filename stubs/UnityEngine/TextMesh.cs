// Stand-in for UnityEngine.TextMesh (Unity engine): a text shown in the world; its text and font are kept as data.
namespace UnityEngine
{
	public class TextMesh : Component
	{
		private string _text = "";

		public string text
		{
			get { return _text; }
			set { _text = value ?? ""; }
		}

		public Font font { get; set; }
	}
}
