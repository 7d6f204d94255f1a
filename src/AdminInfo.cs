/*
 * Sets the child Text on each enable to an admin label, adding the user's name in upper case when
 * the Data singleton exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdminInfo : MonoBehaviour
{
    private Text _adminInfo;

    private void OnEnable()
    {
        _adminInfo = GetComponentInChildren<Text>();

        if (Data.INSTANCE == null)
        {
            _adminInfo.text = "ADMIN";
        }
        else
        {
            _adminInfo.text = "ADMIN: " + Data.INSTANCE.user.name.ToUpper();
        }
    }
}
