/*
 * Builds the child Text on each enable from the current customer's first initial and surname and
 * from the selected model name, one item per line. It falls back to a plain label when Data is
 * missing or when neither item is available.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomerInfo : MonoBehaviour
{
    private Text _customerInfo;

    private void OnEnable()
    {
        _customerInfo = GetComponentInChildren<Text>();

        if (Data.INSTANCE == null)
        {
            _customerInfo.text = "DATA CAPTURE";
        }
        else
        {
            _customerInfo.text = string.Empty;

            if (!string.IsNullOrEmpty(Data.INSTANCE.currentCustomer.first_name) &&
                !string.IsNullOrEmpty(Data.INSTANCE.currentCustomer.surname))
            {
                _customerInfo.text += "DATA CAPTURE: " + Data.INSTANCE.currentCustomer.first_name.Substring(0, 1).ToUpper() +
                                      "." + Data.INSTANCE.currentCustomer.surname.ToUpper();
            }

            if (!string.IsNullOrEmpty(Data.INSTANCE.currentModel.name))
            {
                // The line break is added only after a customer line, so a label with only a model
                // has no leading blank line.
                string newLine = !string.IsNullOrEmpty(_customerInfo.text) ? "\n" : string.Empty;

                _customerInfo.text += newLine + "MODEL SELECTED: " + Data.INSTANCE.currentModel.name.Replace("\n", " ");
            }

            if (string.IsNullOrEmpty(_customerInfo.text))
            {
                _customerInfo.text = "DATA CAPTURE";
            }
        }
    }
}
