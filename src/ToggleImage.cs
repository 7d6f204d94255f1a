/*
 * Swaps an image between selected and deselected sprites to match a toggle's on or off value.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleImage : MonoBehaviour
{
  public Image image;
  public Sprite selectedImage;
  public Sprite deselectedImage;

  public void ToggleValueChanged(bool isON)
  {
    if (isON)
    {
      image.sprite = selectedImage;
    }
    else
    {
      image.sprite = deselectedImage;
    }
  }
}
