using UnityEngine;

namespace RenderHeads.Media.AVProVideo.Demos
{
	/// <summary>
	/// A simple script that contains a title and description.
	/// Used in the Demo scenes to provide on onscreen prefab that acts as a key to the demo.
	/// </summary>
	public class DemoInfo : MonoBehaviour
	{
		public string _title;
		[Multiline]
		public string _description;
		/// <summary>
		/// The class holds data only and reads none of its own fields.
		/// </summary>
		public MediaPlayer _media;
	}
}
