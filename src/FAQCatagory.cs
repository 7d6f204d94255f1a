/*
 * Builds one button per FAQ category from the app settings. Pressing a button hands that category
 * to the FAQ panel and navigates there.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LordaRia.UINavigation;

public class FAQCatagory : UIManagerPanel
{
	public GameObject faqButtonPrefab;
	public Transform faqButtonContainer;
	public FAQ faq;

	bool _setup;

	public override void ViewWillAppear(bool fromBackButton)
	{
		base.ViewWillAppear(fromBackButton);

		// _setup limits the build to the first appearance; later appearances reuse the same
		// buttons.
		if(!_setup)
		{
			foreach(Transform t in faqButtonContainer)
			{
				Destroy(t.gameObject);
			}

			foreach(FAQCatagoryModel _cat in Data.INSTANCE.app_settings.faq_categories)
			{
				GameObject faqButtonGameObject = Instantiate(faqButtonPrefab, faqButtonContainer);
				faqButtonGameObject.GetComponentInChildren<TextMeshProUGUI>().text = _cat.title;
				faqButtonGameObject.GetComponent<Button>().onClick.AddListener(()=>
					{
						// Assigned before the segue because FAQ reads cat in its ViewWillAppear.
						faq.cat = _cat;

						UIManager.INSTANCE.PerformSegueWithIdentifier ("FAQ");
					});
			}

			_setup = true;
		}
	}

	public override void ViewDidAppear(bool fromBackButton)
	{
		base.ViewDidAppear(fromBackButton);

		// Turned off and on so its components run their enable handling with the buttons present.
		faqButtonContainer.gameObject.SetActive(false);
		faqButtonContainer.gameObject.SetActive(true);
	}
}
