/*
 * Popup asking which make and model the customer currently owns. The make list holds the distinct
 * makes from the app settings, and the model list follows the chosen make. Closing stores each
 * choice on the customer, or an empty string when nothing was chosen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

using TMPro;

using LordaRia.UINavigation;

public class MakeModelPopUp : UIManagerPanel
{
	public Dropdown_OBDAREX makeDropdown;
	public Dropdown_OBDAREX modelDropdown;

	public override void ViewWillAppear(bool fromBackButton)
	{
		base.ViewDidAppear (fromBackButton);

		// Any open option lists are closed before their options are replaced.
		makeDropdown.CloseOptions ();
		modelDropdown.CloseOptions ();

		SetupMakeDropDown ();
	}

	public void SetupMakeDropDown()
	{
		string[] options = (from m in Data.INSTANCE.app_settings.makes_and_models select m.make).Distinct().ToArray();
		// The model dropdown starts with no options and its no-selection text; SetupModelDropDown
		// fills it once a make is chosen.
		makeDropdown.SetOptions (options, -1);
		modelDropdown.SetOptions (new string[0], -1);
		modelDropdown.selected.text = modelDropdown.noSelectionText;
	}

	public void SetupModelDropDown()
	{
		// Takes the models of the first entry matching the chosen make. Distinct compares the
		// model collections themselves, so if two entries share a make, only the first entry's
		// models appear.
		string[] options = (from m in Data.INSTANCE.app_settings.makes_and_models where m.make == makeDropdown.selected.text select m.models).Distinct().FirstOrDefault().ToArray();
		modelDropdown.SetOptions (options, -1);
	}

	public void SubmitCancelBtn ()
	{
		// Comparing against noSelectionText detects that nothing was chosen, and that case stores
		// an empty string.
		if (makeDropdown.selected.text != makeDropdown.noSelectionText) {
			Data.INSTANCE.currentCustomer.current_make = makeDropdown.selected.text;
		} else {
			Data.INSTANCE.currentCustomer.current_make = string.Empty;
		}

		if (modelDropdown.selected.text != modelDropdown.noSelectionText) {
			Data.INSTANCE.currentCustomer.current_model = modelDropdown.selected.text;
		} else {
			Data.INSTANCE.currentCustomer.current_model = string.Empty;
		}
		UIManager.INSTANCE.PopPanelFromStack();
	}


}
