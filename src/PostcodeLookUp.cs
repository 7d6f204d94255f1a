/*
 * Lists dealers so the customer can choose one during data capture. Setup runs 0.1 s after a
 * normal open and shows the dealers closest to the customer's postcode, or every dealer when no
 * closest list is returned. Choosing one stores its dealer_id, closes the panel and calls
 * PostcodePicked on the current DataCapture after 0.4 s.
 */
using System.Collections.Generic;
using LordaRia.UINavigation;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Postcode look up.
/// </summary>
public class PostcodeLookUp : UIManagerPanel {
    public DealerOptionBtn dealerOptionBtnPrefab;
    public Transform contentView;

    /* Open */
    
    /// <summary>
    /// View will appear.
    /// </summary>
    /// <param name="fromBackButton">If set to <c>true</c> from back button.</param>
    public override void ViewWillAppear( bool fromBackButton )
    {
        if( !fromBackButton )
        {
            // Opening with the back button skips Setup, so the existing buttons stay.
            Invoke( "Setup", 0.1f );
        }
    }
    
    /* Actions */
    
    void Setup()
    {
        List<DealerModel> closestDealers = DealerModel.GetClosestDealers(Data.INSTANCE.currentCustomer.postal_code);
        // A null result falls back to the full dealer list.
        if (closestDealers == null)
        {
            closestDealers = Data.INSTANCE.dealers;
        }

        foreach (Transform child in contentView)
        {
            Destroy(child.gameObject);
        }
        
        foreach (DealerModel dealer in closestDealers)
        {
            DealerOptionBtn dealerOption = Instantiate(dealerOptionBtnPrefab, contentView);
            dealerOption.title.text = dealer.name;
            dealerOption.description.text = dealer.address_1 + "\n" + dealer.city + "\n" + dealer.postcode;
            // Each lambda keeps its own dealer, because the foreach variable is fresh on each
            // pass.
            dealerOption.button.onClick.AddListener(() =>
                                                    {
                                                        Data.INSTANCE.currentCustomer.organisation.dealer_id = dealer.dealer_id;
                                                        
                                                        UIManager.INSTANCE.PopPanelFromStack();
                                                        // The 0.4 s delay lets the pop happen before
                                                        // DataCapture reacts to the choice.
                                                        DataCapture.CURRENT_CAPTURE.Invoke("PostcodePicked", 0.4f);
                                                    });
        }
    }
}
