/*
 * Holds a UI Text label reference for the inspector to assign.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListName : MonoBehaviour
{
  public Text label;
}
