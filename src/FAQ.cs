/*
 * Shows the questions of the category held in cat as buttons; the category panel assigns cat
 * before navigating here. Pressing a button fills the answer panel's header and body and then
 * moves to it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LordaRia.UINavigation;

public class FAQ : UIManagerPanel
{
	public GameObject faqButtonPrefab;
	public Transform faqButtonContainer;

	public FAQCatagoryModel cat;
	public Text answerHeader;

	public TextMeshProUGUI answerBody;

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();
	}

	public override void ViewWillAppear(bool fromBackButton)
	{
		base.ViewWillAppear(fromBackButton);

		// Buttons are rebuilt only on forward navigation, so returning from an answer keeps the
		// existing list. Each lambda captures its own loop variable faq.
		if(!fromBackButton)
		{
			foreach(Transform t in faqButtonContainer)
			{
				Destroy(t.gameObject);
			}

			foreach(FAQModel faq in cat.faqs)
			{
				GameObject faqButtonGameObject = Instantiate(faqButtonPrefab, faqButtonContainer);
				faqButtonGameObject.GetComponentInChildren<TextMeshProUGUI>().text = faq.question;
				faqButtonGameObject.GetComponent<Button>().onClick.AddListener(()=>
					{
						GoToAnswerPage(faq.question, faq.answer);
					});
			}
		}
	}

	public override void ViewDidAppear(bool fromBackButton)
	{
		base.ViewDidAppear(fromBackButton);

		// Turning the container off and on runs its components' enable handling again with the new
		// buttons present.
		faqButtonContainer.gameObject.SetActive(false);
		faqButtonContainer.gameObject.SetActive(true);
	}

	void GoToAnswerPage(string header, string body)
	{
		// The texts are set before the segue, so the answer panel appears already filled.
		answerHeader.text = header;
		answerBody.text = body;

		UIManager.INSTANCE.PerformSegueWithIdentifier ("FAQAnswer");
	}
}
