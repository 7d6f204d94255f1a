/*
 * Groups the UI references for one vehicle model entry in a list.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ModelListBtn : MonoBehaviour
{
  public VehicleModel vehicle;
  public Button button;
  public Image image;
  public Text description;
  public Image progress;
  public TextMeshProUGUI vrLogo;
  public TextMeshProUGUI KMIlogo;
}
