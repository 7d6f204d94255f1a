/*
 * Dialog panel whose title, message and two buttons UIManager.ShowWarning fills in.
 * TemplateWarning shows a sample, tells the buttons apart by comparing the label passed back, and
 * then pops the dialog itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LordaRia.UINavigation {
    public class UIWarning: UIManagerPanel {
        public Text     title;
        public Text     msg;
        public Button   submit;
        public Button   cancel;

        public void TemplateWarning() {
           UIManager.INSTANCE.ShowWarning("WHOOPS", 
                                          "This is a template warning", 
                                          "Okay", 
                                          "Cancel",
                                          (string buttonString) => {
               if(buttonString == "Okay") {
                    Debug.Log("User hit Okay");
               } else {
                    Debug.Log("User hit Cancel");
               }
               UIManager.INSTANCE.PopPanelFromStack();   
           }); 
        }
    }
}
