/*
 * Extends the navigation bar so the home and FAQ buttons follow whichever panel is on top of the
 * UIManager stack, and routes back and home presses. Back and Home read that same stack top to
 * pick their path, and some paths ask for confirmation through a warning dialog before logging out
 * or clearing the current customer. Overlay panels leave both buttons as they were.
 */
using System.Linq;
using UnityEngine;
using LordaRia.UINavigation;

public class NavBar : UINavigationBar
{
  public GameObject homeBtn;
  public GameObject faqBtn;

  public override void UpdateNavBar(UIManagerPanel panel)
  {
    base.UpdateNavBar(panel);

    if (panel.isOverlay)
      return;

    // Home is hidden on login, forgot, home, FAQ and load panels; on any other panel it shows only
    // if a Home panel sits somewhere in the stack.
    if (UIManager.INSTANCE.stack.Last().name == "Login" || UIManager.INSTANCE.stack.Last().name == "Forgot"
        || UIManager.INSTANCE.stack.Last().name == "Home" || UIManager.INSTANCE.stack.Last().name == "FAQCatagory"
        || UIManager.INSTANCE.stack.Last().name == "FAQ" || UIManager.INSTANCE.stack.Last().name == "FAQAnswer"
        || UIManager.INSTANCE.stack.Last().name == "Load")
      homeBtn.SetActive(false);
    else
    {
      GameObject result = UIManager.INSTANCE.stack.Where(item => item.name == "Home").FirstOrDefault();
      homeBtn.SetActive((result != null));
    }

    // FAQ is hidden while an FAQ, login, forgot or load panel is on top, and shown on any other
    // panel.
    if (UIManager.INSTANCE.stack.Last().name == "FAQ" || UIManager.INSTANCE.stack.Last().name == "FAQAnswer"
      || UIManager.INSTANCE.stack.Last().name == "FAQCatagory" || UIManager.INSTANCE.stack.Last().name == "Login"
        || UIManager.INSTANCE.stack.Last().name == "Forgot" || UIManager.INSTANCE.stack.Last().name == "Load")
      faqBtn.SetActive(false);
    else
      faqBtn.SetActive(true);
  }

  public void FAQ()
  {
    UIManager.INSTANCE.PerformSegueWithIdentifier("FAQCatagory");
  }

  public override void Back()
  {
    // login -> home
    if (UIManager.INSTANCE.stack.Last().name == "Home")
    {
      UIManager.INSTANCE.ShowWarning("LOG OUT", "Are you sure you want to log out?", "YES", "NO", (btnString) =>
      {
        if (btnString == "YES")
        {
          Data.INSTANCE.LogOut();
        }
        else
        {
          // Any answer other than YES pops one panel from the stack.
          UIManager.INSTANCE.PopPanelFromStack();
        }
      });
    }
    // rate experience
    else if (UIManager.INSTANCE.stack.Last().name == "Rate")
    {
      UIManager.INSTANCE.PopToPanelWithIdentifier("ExperienceOptions");
    }
    else if (UIManager.INSTANCE.stack.Last().name == "ModelSelect" && !string.IsNullOrEmpty(Data.INSTANCE.currentCustomer.first_name))
    {
      // On ModelSelect with a customer first name set, leaving asks before discarding that lead.
      ClearUserDataWarning();
    }
    else
    {
      UIManager.INSTANCE.PopPanelFromStack();
    }
  }

  public void Home()
  {
    // Because && binds tighter than ||, the empty first name check applies only to ModelSelect;
    // these panels return straight to Home, and any other panel asks before clearing the lead.
    if (UIManager.INSTANCE.stack.Last().name == "ModelSelect" && string.IsNullOrEmpty(Data.INSTANCE.currentCustomer.first_name)
      || UIManager.INSTANCE.stack.Last().name == "Submited" || UIManager.INSTANCE.stack.Last().name == "Passcode"
      || UIManager.INSTANCE.stack.Last().name == "AdminDashboard" || UIManager.INSTANCE.stack.Last().name == "Graph"
      || UIManager.INSTANCE.stack.Last().name == "MostActive" || UIManager.INSTANCE.stack.Last().name == "FAQ"
      || UIManager.INSTANCE.stack.Last().name == "FAQAnswer" || UIManager.INSTANCE.stack.Last().name == "FAQCatagory"
      || UIManager.INSTANCE.stack.Last().name == "PasscodeReset")
    {
      UIManager.INSTANCE.PopToPanelWithIdentifier("Home");
    }
    else
    {
      ClearUserDataWarning();
    }
  }

  public void ClearUserDataWarning()
  {
    UIManager.INSTANCE.ShowWarning("HOME", "Are you sure you want to clear current lead data?", "YES", "NO", (btnString) =>
    {
      if (btnString == "YES")
      {
        // YES replaces the current customer, then pops back to the Home panel.
        CustomerModel.NewCustomer();
        UIManager.INSTANCE.PopToPanelWithIdentifier("Home");
      }
      else
      {
        UIManager.INSTANCE.PopPanelFromStack();
      }
    });
  }
}
