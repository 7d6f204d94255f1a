/*
 * Top bar whose back button pops the navigation stack and whose burger button segues to the
 * manager's burgerPanel. UIManager calls UpdateNavBar after each segue to show or hide those
 * buttons for the new top panel. On Awake the bar records its Content height, which panels use to
 * push their content below it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LordaRia.UINavigation {
    public class UINavigationBar: MonoBehaviour {
        public Transform    leftButtonContainer;
        public Transform    rightButtonContainer;
        public Button       backButton;
        public Button       burgerButton;
        public Text         title;

        public int height;

        protected void Awake() {
            if(backButton) {
                backButton.onClick.AddListener(Back);
            }

            if(burgerButton) {
                burgerButton.onClick.AddListener(Burger);
            }

            // height is taken from sizeDelta.y, which equals the content's height only when its
            // vertical anchors do not stretch.
            RectTransform content = (RectTransform) transform.Find("Content");
            if(content == null) {
                Debug.LogError(gameObject.name + ": Child named 'Content' is required for animation to work");
            }
            height = (int) content.sizeDelta.y;
        }

        public void ShowBackBtn(bool show) {
            if(backButton) {
                backButton.gameObject.SetActive(show);
            }
        }

        public void ShowBurgerBtn(bool show) {
            if(burgerButton) {
                burgerButton.gameObject.SetActive(show);
            }
        }

        /// <summary>
        /// Updates the nav bar.
        /// This is called after a panel has loaded, after a segue
        /// </summary>
        /// <param name="panel">Panel.</param>
        public virtual void UpdateNavBar(UIManagerPanel panel) {
            // Overlays leave the buttons as the panel beneath set them.
            if(!panel.isOverlay) {
                UIManager.INSTANCE.uiNavigationBar.ShowBackBtn(panel.showBackButton);
                UIManager.INSTANCE.uiNavigationBar.ShowBurgerBtn(panel.showBurger);  
            }
        }

        /// <summary>
        /// Also reached from UIManager.Update on the Cancel button, so an override changes both
        /// paths.
        /// </summary>
        public virtual void Back() {
            UIManager.INSTANCE.PopPanelFromStack();
        }

        public virtual void Burger() {
            UIManager.INSTANCE.PerformSegueToPanel(UIManager.INSTANCE.burgerPanel);
        }
    }
}
