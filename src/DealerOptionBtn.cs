/*
 * Holds inspector references to a dealer option row's two labels and its button.
 */
using UnityEngine;
using UnityEngine.UI;

public class DealerOptionBtn : MonoBehaviour
{
    public Text title;
    public Text description;
    public Button button;
}
