using UnityEngine;

namespace RenderHeads.Media.AVProVideo.Demos
{
	/// <summary>
	/// A simple script that will randomize and rotate the attached object.
	/// Used in the Demo scenes to add a little movement to the 3D text objects.
	/// </summary>
	[RequireComponent(typeof(Transform))]
	public class AutoRotate : MonoBehaviour
	{
		private float x, y, z;
		private float _timer;

		private void Awake()
		{
			Randomise();
		}

		void Update()
		{
			// Scaling by deltaTime keeps the speed the same at any frame rate.
			transform.Rotate(x * Time.deltaTime, y * Time.deltaTime, z * Time.deltaTime);

			_timer -= Time.deltaTime;
			if (_timer <= 0f)
			{
				Randomise();
			}
		}

		/// <summary>
		/// Each axis gets a speed in degrees per second in [-32, 32], held for 5 to 10 seconds.
		/// </summary>
		private void Randomise()
		{
			float d = 32f;
			x = Random.Range(-d, d);
			y = Random.Range(-d, d);
			z = Random.Range(-d, d);
			_timer = Random.Range(5f, 10f);
		}
	}
}
