/*
 * Each frame, sums the heights of the content's direct children and sets the content height to
 * that total, clamped to minHeight and maxHeight.
 */
using UnityEngine;

public class Resize : MonoBehaviour
{

  public RectTransform content;
  public float childrenTotalHeight;
  public float singleChildHeight;
  public int minHeight = -1;
  public int maxHeight = -1;

  // Update is called once per frame
  void Update()
  {
    childrenTotalHeight = 0;
    foreach (Transform child in content)
    {
      singleChildHeight = child.GetComponent<RectTransform>().rect.height ;  
      childrenTotalHeight += singleChildHeight;
    }

    // A bound of -1 turns it off; children totalling 500 with maxHeight 300 give 300.
    if(childrenTotalHeight > maxHeight && maxHeight != -1)
    {
      content.sizeDelta = new Vector2(content.sizeDelta.x, maxHeight);
    }
    else if(childrenTotalHeight < minHeight && minHeight != -1)
    {
      content.sizeDelta = new Vector2(content.sizeDelta.x, minHeight);
    }
    else
    {
      content.sizeDelta = new Vector2(content.sizeDelta.x, childrenTotalHeight);
    }
  }
}
