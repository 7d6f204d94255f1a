/*
 * Fills the first index stars and empties the rest, storing index as the rating; index 3 fills
 * stars 0, 1 and 2.
 */
using UnityEngine;
using UnityEngine.UI;

public class StarRating : MonoBehaviour
{
  public Image[] stars;
  public Sprite empty_star;
  public Sprite filled_star;

  public int currentRating;

  public void ImageClickedAtIndex(int index)
  {
    int idx = 0;
    foreach (var image in stars)
    {
      if (idx < index)
      {
        image.sprite = filled_star;
      }
      else
      {
        image.sprite = empty_star;
      }
      idx++;
    }
    currentRating = index;
  }
}
