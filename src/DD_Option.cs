using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Row component of the dropdown prefab. Dropdown_OBDAREX sets title on each instantiated row.
/// </summary>
public class DD_Option : MonoBehaviour
{
    public Text title;
}
