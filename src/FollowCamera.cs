using UnityEngine;

public class FollowCamera : MonoBehaviour
{

  public Transform followCamera;


  // Update is called once per frame
  void Update()
  {
    // Eases toward the camera's rotation, frame-rate scaled. At 60 fps, t is about 0.083, closing
    // roughly 8% of the gap each frame.
    transform.rotation = Quaternion.Lerp(transform.rotation, followCamera.rotation, Time.deltaTime * 5f);
  }
}
