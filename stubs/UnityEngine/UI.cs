// Stand-in for Unity's uGUI (UnityEngine.UI): the members the uGUI actions call. Nothing is drawn.
namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public virtual Color color { get; set; } = Color.white;
	}

	public class Image : Graphic
	{
		public float fillAmount { get; set; } = 1;
	}

	public class Text : Graphic
	{
		public string text { get; set; } = "";
	}
}
