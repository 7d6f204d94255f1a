/*
 * Final step of a lead: it adds the model being viewed to the customer's list of models, then
 * either returns to model selection for another model or timestamps, submits and resets the
 * customer. ModelsBtn and SubmitBtn share the same add-once step, so the model's customerInfo is
 * appended only if the list does not already hold it. The note field mirrors the customer's
 * additional_info in both directions: it is shown on appear, written back on each edit and written
 * again at submit.
 */
using UnityEngine;
using UnityEngine.UI;
using LordaRia.UINavigation;

public class EndChoices : UIManagerPanel
{
	public InputField noteInputField;
	public GameObject modelsButton;

	public override void ViewWillAppear(bool fromBackButton)
	{
		base.ViewWillAppear(fromBackButton);

		// The button for adding another model shows only while fewer than two models are recorded:
		// it shows with one and hides with two.
		modelsButton.SetActive(Data.INSTANCE.currentCustomer.models.Count < 2);
	}

	public override void ViewDidAppear(bool fromBackButton)
	{
		noteInputField.text = Data.INSTANCE.currentCustomer.additional_info;
	}

	public void NoteUpdated(string note)
	{
		// Kept on the customer as it is typed, so a note left without submitting still reaches the lead.
		Data.INSTANCE.currentCustomer.additional_info = note;
	}

	public void ModelsBtn()
	{
		// The Contains check stops a repeat press from adding the same customerInfo twice. The
		// identifiers are copied onto it first, so the stored entry carries them after
		// currentModel is replaced below.
		if(!Data.INSTANCE.currentCustomer.models.Contains(Data.INSTANCE.currentModel.customerInfo))
		{
			Data.INSTANCE.currentModel.customerInfo.id_string = Data.INSTANCE.currentModel.id_string;
			Data.INSTANCE.currentModel.customerInfo.model_identifier = Data.INSTANCE.currentModel.model_identifier;
			if (Data.INSTANCE.currentModel.kmi)
			{
				// A kmi model's identifier gets the suffix, so "abc" is stored as
				// "abc_prerelease".
				Data.INSTANCE.currentModel.customerInfo.model_identifier += "_prerelease";
			}

			Data.INSTANCE.currentCustomer.models.Add(Data.INSTANCE.currentModel.customerInfo);
		}

		// Starting a fresh model means the next pass through selection begins with empty customer
		// info.
		Data.INSTANCE.currentModel = new VehicleModel ();

		UIManager.INSTANCE.PopToPanelWithIdentifier ("ModelSelect");
	}

	public void AdditionalOptions()
	{
		UIManager.INSTANCE.PerformSegueWithIdentifier ("AdditionalInfo");
	}

	public void SubmitBtn()
	{
		if (!Data.INSTANCE.currentCustomer.models.Contains (Data.INSTANCE.currentModel.customerInfo)) {
			Data.INSTANCE.currentModel.customerInfo.id_string = Data.INSTANCE.currentModel.id_string;
			Data.INSTANCE.currentModel.customerInfo.model_identifier = Data.INSTANCE.currentModel.model_identifier;
			if (Data.INSTANCE.currentModel.kmi)
			{
				Data.INSTANCE.currentModel.customerInfo.model_identifier += "_prerelease";
			}

			Data.INSTANCE.currentCustomer.models.Add (Data.INSTANCE.currentModel.customerInfo);
		}

		// Stored as UTC in "yyyy-MM-dd HH:mm:ss" form.
		Data.INSTANCE.currentCustomer.datetime = System.DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
		Data.INSTANCE.currentCustomer.additional_info = noteInputField.text;

		// The customer is submitted before a new one is started.
		CustomerModel.SubmitCustomer();
		CustomerModel.NewCustomer();

		UIManager.INSTANCE.PerformSegueWithIdentifier ("Submited");
	}
}
