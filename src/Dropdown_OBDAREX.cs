/*
 * A hand-built dropdown. SetOptions rebuilds one prefab row per string under content, and clicking
 * a row copies its title into the selected label, hides the list and raises onValueUpdated.
 * Options set in the inspector are applied in Awake with nothing selected.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Dropdown_OBDAREX : MonoBehaviour
{
    public UnityEvent onValueUpdated;
    public string noSelectionText;
    public Text selected;
    public GameObject options;
    public GameObject optionPrefab;
    public Transform content;
    public string[] mDropdownOptions;

    private void Awake()
    {
        if (mDropdownOptions.Length > 0)
        {
            SetOptions(mDropdownOptions, -1);
        }
    }

    public void SetOptions(string[] dropdownOptions, int selectedIdx)
    {
        // An empty array keeps the old rows and the stored options and only blanks the label.
        if (dropdownOptions.Length == 0)
        {
            selected.text = string.Empty;
            return;
        }

        mDropdownOptions = dropdownOptions;

        options.SetActive(false);

        // An index of -1, or one that is past the end of the array, shows noSelectionText instead.
        if (selectedIdx != -1 && selectedIdx < dropdownOptions.Length)
            selected.text = dropdownOptions[selectedIdx];
        else
            selected.text = noSelectionText;

        foreach (Transform child in content)
            Destroy(child.gameObject);

        foreach (string _option in dropdownOptions)
        {
            var optionInstance = Instantiate(optionPrefab, content);

            DD_Option option = optionInstance.GetComponent<DD_Option>();
            option.title.text = _option;
            Button optionButton = optionInstance.GetComponent<Button>();

            // option is declared inside the loop, so each button's lambda reads its own row's
            // title.
            optionButton.onClick.AddListener(() =>
            {
                selected.text = option.title.text;
                CloseOptions();
                onValueUpdated.Invoke();
            });
        }
    }

    public void ToggleOptions()
    {
        options.SetActive(!options.activeSelf);
    }

    public void CloseOptions()
    {
        options.SetActive(false);
    }
}
