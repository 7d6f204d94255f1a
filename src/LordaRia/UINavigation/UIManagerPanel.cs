/*
 * Base component for every navigable panel. Its fields tell UIManager and the nav bar how the
 * panel is shown: overlay or full screen, segue direction, and which bar elements appear.
 * UIManager calls its virtual lifecycle hooks around each segue, and subclasses override them. A
 * child named "Content" is required; it is the part that is animated, hidden and lifted.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LordaRia.UINavigation {
    [RequireComponent(typeof(Canvas))]
    [RequireComponent(typeof(CanvasScaler))]
    [RequireComponent(typeof(CanvasGroup))]
    [RequireComponent(typeof(GraphicRaycaster))]
    [RequireComponent(typeof(Animator))]
    public class UIManagerPanel: MonoBehaviour {
        [Header("UIMangerPanel")]
        public bool                        isOverlay;
        public bool                        disableNativeBack;

        public UIManager.segueDirection_t  segueDirection;
        public bool                        showNavbar             = true;
        public bool                        showBackButton         = true;
        public bool                        showBurger             = true;
        
        public Transform           content { get; set; }

        /// <summary>
        /// ViewDidLoad runs only when Content was found, so subclasses can rely on content being
        /// set there.
        /// </summary>
        protected void Awake() {
            content = transform.Find("Content");
            if(content == null) {
                Debug.LogError(gameObject.name + ": Child named 'Content' is required for animation to work");
                return;
            }

            ViewDidLoad();
        }

        protected void Start() {
            // With the bar shown, the content's top edge is pushed down by the bar's height; full
            // panels without a bar hide it, and overlays leave it as it was. This reads
            // UIManager.INSTANCE, so the manager's Awake must already have run.
            if(showNavbar) {
                UIManager.INSTANCE.uiNavigationBar.gameObject.SetActive(true);
                ((RectTransform) content).offsetMax = new Vector2(((RectTransform) content).offsetMax.x, -UIManager.INSTANCE.uiNavigationBar.height);
            } else if(!isOverlay) {
                UIManager.INSTANCE.uiNavigationBar.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// Replaces the manager's list of fields that trigger the keyboard lift with this panel's
        /// InputFields.
        /// </summary>
        public void UpdateInputs() {
            if(UIManager.INSTANCE != null)
              UIManager.INSTANCE.inputFields = GetComponentsInChildren<InputField>();
        }

        public virtual void ViewDidLoad() {}

        /// <summary>
        /// Overrides should call the base to keep the bar's visibility in step with showNavbar.
        /// </summary>
        public virtual void ViewWillAppear(bool fromBackButton) {
            if(!isOverlay)
                UIManager.INSTANCE.uiNavigationBar.gameObject.SetActive(showNavbar);
        }

        public virtual void ViewDidAppear(bool fromBackButton)     {}
        public virtual void ViewWillDisappear()                    {}
        public virtual void ViewDidDisappear()                     {}   
        
        public virtual void PrepareForSegueWithIdentifier(string identifier, GameObject destinationPanel) {}

        /// <summary>
        /// Content may have been hidden by UIManager.Added while another panel was on top, so it is
        /// restored whenever the panel is deactivated.
        /// </summary>
        private void OnDisable() {
            content.gameObject.SetActive(true);
        }
    }
}
