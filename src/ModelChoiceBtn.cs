/*
 * Toggles a model choice on the Graph or MostActive panel above it, both found in Awake, and tints
 * its image with the colour that panel returns.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModelChoiceBtn : MonoBehaviour
{
  public string model_identifier;
  public Image img;
  public Text label;
  public Graph graphPanel;
  public MostActive activePanel;

  public void Awake()
  {
    graphPanel = GetComponentInParent<Graph>();
    activePanel = GetComponentInParent<MostActive>();
  }

  public void Toggle()
  {
    Color? newColor = null;
    if (graphPanel != null)
    {
      newColor = graphPanel.SetData(label.text, model_identifier);
    }
    if (activePanel != null)
    {
      newColor = activePanel.SelectData(model_identifier);
    }
    // MostActive's colour wins if both panels exist; null leaves the tint unchanged.
    if (newColor != null)img.color = (Color)newColor;
  }
}
