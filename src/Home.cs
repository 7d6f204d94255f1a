/*
 * Start screen: it picks a random background each time it appears, reports any stored download
 * error after appearing, and on every frame shows how many leads wait in the sync queue.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LordaRia.UINavigation;

public class Home : UIManagerPanel {

	public GameObject adminBtn;
	public Text dealerName;
	public Text queInfo;
	public Image image;

	public int currentIndex = 0;
	public List<Texture2D> backgroundImages = new List<Texture2D>();


	public override void ViewWillAppear(bool fromBackButton)
	{
		base.ViewWillAppear (fromBackButton);

		// The integer Random.Range excludes its maximum, so the index falls in 0 to Count-1. With
		// no images it returns 0 and the guard skips the sprite.
		currentIndex = UnityEngine.Random.Range(0, backgroundImages.Count);
		if(backgroundImages.Count > 0)
		{
			image.sprite = backgroundImages[currentIndex].ToSprite();
		}
	}

	public override void ViewDidAppear(bool fromBackButton)
	{
		base.ViewDidAppear (fromBackButton);

		if (!string.IsNullOrEmpty (Data.INSTANCE.downloadError)) {
			Data.INSTANCE.ApiCallFailed (Data.INSTANCE.downloadError);
		}
	}

	void Update()
	{
		// A count of one uses singular wording and more than one uses plural; an empty queue
		// clears the text.
		if (DataQue.instance.que.Count == 1) {
			queInfo.text = "This device has " + DataQue.instance.que.Count + " unsynced lead\nplease connect to a network";
		} else if (DataQue.instance.que.Count > 1) {
			queInfo.text = "This device has " + DataQue.instance.que.Count + " unsynced leads\nplease connect to a network";
		} else {
			queInfo.text = string.Empty;
		}
	}


}
