/*
 * Each call swaps modes: with the flag set it disables cardboard and enables tracking, otherwise
 * the reverse, then flips the flag.
 */
using LordaRia.XR;
using UnityEngine;

public class ToggleVr : MonoBehaviour
{
  public bool isCarboard = true;
  public void ToggleVR()
  {
    if(isCarboard)
    {
      CardboardCamera.INSTANCE.DisableCardboard(false);
      CardboardCamera.INSTANCE.EnableTracking();
    }
    else
    {
      CardboardCamera.INSTANCE.EnableCardboard(false);
      CardboardCamera.INSTANCE.DisableTracking();      
    }
    isCarboard = !isCarboard;
  }
}
