using UnityEngine;
using System.IO;

namespace RenderHeads.Media.AVProVideo.Demos
{
	/// <summary>
	/// Simple demo script that reads a video file into memory and opens it from that buffer.
	/// </summary>
	public class LoadFromBuffer : MonoBehaviour
	{
		[SerializeField] MediaPlayer _mp = null;
		[SerializeField] string _filename = string.Empty;

		void Start()
		{
			if (_mp != null)
			{
				// The whole file is read into memory. A missing file throws here, so the player is
				// never opened.
				byte[] bytes = File.ReadAllBytes(_filename);
				if (bytes != null)
				{
					_mp.OpenVideoFromBuffer(bytes, true);
				}
			}
			// This runs even when no player is set.
			System.GC.Collect();
		}
	}
}
