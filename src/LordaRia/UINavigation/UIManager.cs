/*
 * Navigation controller that keeps a stack of panel GameObjects taken from its own children, with
 * index 0 as the root and the last entry on top. Segues find a child panel by name and call the
 * panels' lifecycle hooks. They then play an Animator state named after the segue direction, and
 * CheckState polls until the animation ends before Added or Removed update the stack and the
 * navigation bar. While that polling runs, _isAnimating makes every navigation entry point return
 * early. The class also lifts the top panel's content while an input field is focused and fills in
 * and shows the warning dialog. Awake sets the static INSTANCE that panels and the nav bar read.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace LordaRia.UINavigation {
    public class UIManager: MonoBehaviour {
        /// <summary>
        /// Besides NONE, the member names double as Animator state names: a push plays the name
        /// itself (e.g. "RIGHT") and a pop plays "Pop" plus the name (e.g. "PopRIGHT"); NONE skips
        /// animation entirely.
        /// </summary>
        public enum segueDirection_t {
            RIGHT,
            TOP,
            BOTTOM,
            LEFT,
            FADE,
            NONE
        }
        
        /// <summary>
        /// Assigned in Awake; if more than one manager wakes, the last one wins.
        /// </summary>
        public static UIManager INSTANCE;
        
        public GameObject              initialPanel;
        public int                     targetFrameRate = 60;
        public bool                    autoAdjustForTouchKeyboard;
        /// <summary>
        /// When set, SetRootPanel copies referenceResolution, screenMatchMode and
        /// matchWidthOrHeight onto every child's CanvasScaler.
        /// </summary>
        public bool                    scaleCanvas;
        public CanvasScaler.ScreenMatchMode screenMatchMode;
        public Vector2                 referenceResolution = new Vector2(1920, 1080);
        public float                   matchWidthOrHeight  = 1;
        /// <summary>
        /// Target colour of overlay covers; each cover starts with this colour at alpha 0 and fades
        /// toward it.
        /// </summary>
        public Color                   coverColor;
        public UINavigationBar         uiNavigationBar;
        public UIManagerPanel          burgerPanel;
        public UIWarning               warningPanel;

        /// <summary>
        /// A panel is appended only in Added, after its segue animation finishes, so Last() stays
        /// the old panel while a push animates.
        /// </summary>
        [Tooltip("Read-only")]
        public List<GameObject> stack = new List<GameObject>();

        [Tooltip("These input fields will animate up to half screen when selected")]
        public InputField[] inputFields;
        
        /// <summary>
        /// _keyboardShowing records that a focused field has been handled; _contentOffset is true
        /// while MoveInput has content raised; isMoving is true while a MoveInput coroutine runs.
        /// </summary>
        private bool                   _keyboardShowing;
        private bool                   _contentOffset;
        private bool                   _isAnimating = false;
        public bool isMoving            = false;

        public void PerformSegueToPanel(UIManagerPanel panel) {
            PerformSegueWithIdentifier(panel.name);
        }

        /// <summary>
        /// Expects a non-empty stack and a direct child whose name equals identifier; if none
        /// matches, nothing happens. Children without UIManagerPanel that are visited before the
        /// match each log an error.
        /// </summary>
        public void PerformSegueWithIdentifier(string identifier) {
            if(_isAnimating)
                return;
            
            segueDirection_t direction = segueDirection_t.NONE;

            UIManagerPanel fromPanel = stack.Last().GetComponent<UIManagerPanel>();

            foreach(Transform c in transform) {
                UIManagerPanel toPanel = c.GetComponent<UIManagerPanel>();
                if(toPanel) {
                    if(identifier.Equals(c.name)) {
                        direction = toPanel.segueDirection;

                        // The target's ViewWillAppear(false) runs first, then the cover is added
                        // for overlays, then the source's PrepareForSegueWithIdentifier, and
                        // finally AddPanel starts the transition.
                        toPanel.ViewWillAppear(false);

                        if(toPanel.isOverlay) 
                            AddButtonCover(toPanel.gameObject);

                        fromPanel.PrepareForSegueWithIdentifier(identifier, c.gameObject);
                        AddPanel(c.gameObject, direction);

                        break;
                    }
                } else {
                    Debug.LogError("UIMangerPanel required for segue");
                }
            }
        }

        /// <summary>
        /// Example: stack [A,B,C,D] deactivates B and C without animation, RemoveRange leaves
        /// [A,D], and PopPanelFromStack animates D back to A. It needs at least two entries; with
        /// exactly two, the loop and range remove nothing.
        /// </summary>
        public void PopToRoot() {
            if(_isAnimating)
                return;
            
            for(int i = 1; i < stack.Count() - 1; i++) {
                UIManagerPanel tmpPanel = stack[i].GetComponent<UIManagerPanel>();
                tmpPanel.ViewWillDisappear();
                tmpPanel.ViewDidDisappear();
                stack[i].SetActive(false);

                // Covers are matched by parent name, so any cover not under a panel named like the
                // root is destroyed.
                GameObject[] covers = GameObject.FindGameObjectsWithTag("OVERLAY_COVER");
                foreach(GameObject cover in covers) {
                    if(cover.transform.parent.name != stack[0].name) {
                        Destroy(cover);
                    }
                }
            }
            stack.RemoveRange(1, stack.Count() - 2);
            PopPanelFromStack();
        }

        public void PopPanelFromStack() {
            if(_isAnimating)
                return;
            
            segueDirection_t direction = segueDirection_t.NONE;

            // Needs at least two entries; the second-from-top becomes visible and the top is
            // removed only once its exit finishes.
            GameObject toPanel = stack[stack.Count() - 2];
            GameObject fromPanel = stack.Last();
            
            GameObject[] covers = GameObject.FindGameObjectsWithTag("OVERLAY_COVER");
            foreach(GameObject cover in covers) {
                if(cover.transform.parent.name != toPanel.name) {
                    Destroy(cover);
                }
            }

            UIManagerPanel toPanelComponent = stack[stack.Count() - 2].GetComponent<UIManagerPanel>();
            UIManagerPanel fromPanelComponent = stack.Last().GetComponent<UIManagerPanel>();
            if(fromPanelComponent) {
                direction = fromPanelComponent.segueDirection;

                fromPanelComponent.ViewWillDisappear();

                if(toPanelComponent) {
                    toPanelComponent.ViewWillAppear(true);
                    // Added hid this panel's Content when a non-overlay was pushed over it, so it
                    // is shown again before the exit animation reveals it.
                    toPanel.transform.Find("Content").gameObject.SetActive(true);

                    if(direction != segueDirection_t.NONE) {
                        //we want to pop the panel off the stack after the view animates off the screen
                        Animator animator = fromPanel.GetComponent<Animator>();
                        animator.Play("Pop" + direction);
                        StartCoroutine(CheckState(animator, true, toPanel));
                    } else {
                        // Without an animation, removal happens on the next physics step via
                        // Removed instead of after CheckState polling.
                        StartCoroutine(Removed(fromPanelComponent, toPanelComponent));
                    }
                } else {
                    Debug.LogError("UIMangerPanel required for popFromStack");
                }

            } else {
                Debug.LogError("UIMangerPanel required for popFromStack");
            }
        }

        public void PopToPanel(UIManagerPanel panel) {
            PopToPanelWithIdentifier(panel.name);
        }

        /// <summary>
        /// Walks down from the entry below the top, deactivating and removing each panel until one
        /// whose name equals identifier, then pops the top onto it. Example: [A,B,C,D] with "B"
        /// removes C, giving [A,B,D], then animates D back to B. The identifier must name a panel
        /// below the top.
        /// </summary>
        public void PopToPanelWithIdentifier(string identifier) {
            if(_isAnimating)
                return;
            
            bool found = false;
            int position = stack.Count() - 2;
            while(!found) {
                UIManagerPanel tmpPanel = stack[position].GetComponent<UIManagerPanel>();
                if(tmpPanel.name.Equals(identifier)) {
                    found = true;
                } else {
                    stack[position].SetActive(false);

                    GameObject[] covers = GameObject.FindGameObjectsWithTag("OVERLAY_COVER");
                    foreach(GameObject cover in covers) {
                        if(cover.transform.parent.name != identifier) {
                            Destroy(cover);
                        }
                    }

                    stack.Remove(stack[position]);
                    tmpPanel.ViewWillDisappear();
                    tmpPanel.ViewDidDisappear();
                    position--;
                }
            }
            PopPanelFromStack();
        }

        /// <summary>
        /// A null button text hides that button. Listeners are cleared before adding new ones so
        /// earlier dialogs' callbacks do not fire. The callback receives the clicked button's
        /// label, so callers tell buttons apart by text, and it does not close the dialog itself.
        /// </summary>
        public void ShowWarning(string title, string message, string submitText, string cancelText, Action<string> callback) {
            UIWarning tmpWarning = warningPanel.GetComponent<UIWarning>();
            tmpWarning.title.text = title;
            tmpWarning.msg.text   = message;

            if(submitText != null) {
                tmpWarning.submit.gameObject.SetActive(true);
                tmpWarning.submit.GetComponentInChildren<Text>().text = submitText;
                tmpWarning.submit.onClick.RemoveAllListeners();
                tmpWarning.submit.onClick.AddListener(() => {
                    if(callback != null)
                        callback(submitText);
                });    
            } else {
                tmpWarning.submit.gameObject.SetActive(false);
            }

            if(cancelText != null) {
                tmpWarning.cancel.gameObject.SetActive(true);
                tmpWarning.cancel.GetComponentInChildren<Text>().text = cancelText;
                tmpWarning.cancel.onClick.RemoveAllListeners();
                tmpWarning.cancel.onClick.AddListener(() => {
                    if(callback != null)
                        callback(cancelText);
                });
            } else {
                tmpWarning.cancel.gameObject.SetActive(false);
            }

            INSTANCE.PerformSegueToPanel(warningPanel);
        }

        #region Unity Functions
        void Awake() {
            Application.targetFrameRate = targetFrameRate;
            INSTANCE = this;
            
            SetRootPanel(initialPanel);
        }
        
        void Update() {
            //Handle back button for Android
            if(Input.GetButtonDown("Cancel") && stack.Count > 1 && !stack.Last().GetComponent<UIManagerPanel>().disableNativeBack) {
                uiNavigationBar.Back();
            }

            bool   activeTF     = false;
            float  offSet       = 0;
            foreach(var input in inputFields) {
                if(input.isFocused) {
                    // Example: Screen.height 1000 and a field at y 300 give offSet -250, so
                    // MoveInput(250) lifts the content; a field above 550 gives a negative delta,
                    // which takes MoveInput's reset branch instead.
                    offSet   = ((input.transform.position.y) - (Screen.height * 0.55f));
                    activeTF = true;
                }
            }
            if(activeTF) {
                if(!_keyboardShowing && !isMoving) {
                    _keyboardShowing = true;
                    // If several fields report focus, the last one in the array sets the offset.
                    StartCoroutine(MoveInput(-offSet));
                }
            } else {
                if(_keyboardShowing) {
                    _keyboardShowing = false;
                    if(_contentOffset)
                        StartCoroutine(MoveInput(-1));
                }
            }
        }
        #endregion

        /// <summary>
        /// Lerps the top panel's content anchors over roughly 0.2 seconds. A positive delta raises
        /// both anchors by delta/Screen.height + 0.025 and disables the panel's Animator until the
        /// reset. A negative delta restores anchors to 0 and 1 and re-enables it.
        /// </summary>
        private IEnumerator MoveInput(float delta) {
            isMoving = true;
            GameObject currentPanel = stack.Last();
            if(delta > 0) {
                currentPanel.GetComponent<Animator>().enabled = false;
                _contentOffset                                = true;
            }

            float progress  = 0;
            // The step is fixed from the frame time when the coroutine starts: at about 0.0167 s
            // per frame it is about 0.083, so the loop runs about 12 times, each waiting at least
            // one frame.
            float increment = Time.deltaTime / 0.2f;

            RectTransform content   = (RectTransform) currentPanel.GetComponent<UIManagerPanel>().content;

            Vector3 currentAncotMax = content.anchorMax;
            Vector3 newAnchorMax    = currentAncotMax;
            if(delta > 0) {
                // Example: delta 250 on a 1000-high screen raises the anchor by 0.25 + 0.025 =
                // 0.275.
                newAnchorMax.y     += (delta / Screen.height) + 0.025f;
            } else {
                newAnchorMax.y      = 1.0f;
            }
            
            Vector3 currentAncorMin = content.anchorMin;
            Vector3 newAnchorMin    = currentAncorMin;
            if(delta > 0) {
                newAnchorMin.y     += (delta / Screen.height) + 0.025f;
            } else {
                newAnchorMin.y      = 0;
            }

            while(progress < 1) {
                content.anchorMax = Vector3.Lerp(currentAncotMax, newAnchorMax, progress);
                content.anchorMin = Vector3.Lerp(currentAncorMin, newAnchorMin, progress);
                progress         += increment;

                uiNavigationBar.gameObject.SetActive(false);
                uiNavigationBar.gameObject.SetActive(true);

                yield return new WaitForSeconds(0.001f);
            }

            // The loop exits with progress below 1 on its last lerp, so the final anchors are set
            // exactly here.
            content.anchorMax = newAnchorMax;
            content.anchorMin = newAnchorMin;

            if(delta < 0) {
                _contentOffset                                = false;
                currentPanel.GetComponent<Animator>().enabled = true;
            }

            isMoving = false;
        }

        /// <summary>
        /// Rebuilds the stack with only rootPanel, activating it and deactivating every other panel
        /// child. It expects every child, nav bar included, to carry a Canvas, and a CanvasScaler
        /// when scaleCanvas is set. Moving the root and then the nav bar to the end leaves the nav
        /// bar last among the children.
        /// </summary>
        private void SetRootPanel(GameObject rootPanel) {
            stack = new List<GameObject>();

            foreach(Transform c in transform) {
                UIManagerPanel panel = c.GetComponent<UIManagerPanel>();
                if(panel != null) {
                    if(c.gameObject == rootPanel) {
                        stack.Add(c.gameObject);
                        c.gameObject.SetActive(true);
                        panel.ViewDidAppear(false);
                        panel.UpdateInputs();  
                        uiNavigationBar.UpdateNavBar(panel);
                    } else {
                        c.gameObject.SetActive(false);
                    }  
                } else if(c.GetComponent<UINavigationBar>() == null) {
                    Debug.LogError(c.name + ": UIMangerPanel is required");
                }

                c.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
                if(scaleCanvas) {
                    c.GetComponent<CanvasScaler>().uiScaleMode                     = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                    c.GetComponent<CanvasScaler>().referenceResolution             = referenceResolution;
                    c.GetComponent<CanvasScaler>().screenMatchMode                 = screenMatchMode;
                    c.GetComponent<CanvasScaler>().matchWidthOrHeight              = matchWidthOrHeight;
                }
            }

            rootPanel.transform.SetAsLastSibling();
            uiNavigationBar.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Builds a full-stretch, initially transparent Image as the overlay's first child, so it
        /// sits behind the overlay's own content, and fades it in. The Button with an empty
        /// listener takes clicks on the cover without doing anything. The tag lets later pops find
        /// and destroy covers.
        /// </summary>
        private void AddButtonCover(GameObject toPanel) {
            if(stack.Count > 0) {
                GameObject cover = new GameObject();
                cover.transform.parent = toPanel.transform;
                cover.transform.SetAsFirstSibling();
                cover.name = "OVERLAY_COVER";
                cover.tag = "OVERLAY_COVER";

                RectTransform rt = cover.AddComponent<RectTransform>();
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                rt.offsetMin = Vector2.zero;
                rt.offsetMax = Vector2.zero;
                rt.pivot     = new Vector2(0.5f, 0.5f);

                Image i = cover.AddComponent<Image>();
                Color c = coverColor;
                c.a     = 0f;
                i.color = c;
                StartCoroutine(FadeInBlank(i));

                var b = cover.AddComponent<Button>();
                b.onClick.AddListener(() => { });
            }
        }

        private IEnumerator FadeInBlank(Image img) {
            float progress  = 0f;
            // Each step lerps from the image's current colour toward coverColor with a growing
            // factor, so it approaches the target faster than linearly; it stops early once the
            // image has been destroyed.
            float increment = Time.deltaTime / 0.5f;
            while(progress < 1 && img != null) {
                img.color  = Color.Lerp(img.color, coverColor, progress);
                progress  += increment;
                yield return new WaitForSeconds(Time.deltaTime);
            }
        }

        /// <summary>
        /// Activates the panel so its Animator can play; with NONE, Added runs directly and the
        /// stack changes on the next physics step.
        /// </summary>
        private void AddPanel(GameObject panel, segueDirection_t direction) {
            UIManagerPanel currentPanel = stack.Last().GetComponent<UIManagerPanel>();
            UIManagerPanel nextPanel = panel.GetComponent<UIManagerPanel>();
            
            panel.SetActive(true);
            if(direction != segueDirection_t.NONE) {
                Animator animator = panel.GetComponent<Animator>();
                animator.Play(direction.ToString());
                StartCoroutine(CheckState(animator, false, panel));
            } else {
                StartCoroutine(Added(currentPanel, nextPanel));
            }
        }

        /// <summary>
        /// Waits 0.1 s, then finishes once the layer-0 state's normalizedTime passes 1 outside a
        /// transition; otherwise it starts a fresh poll. For a push, stack.Last() is still the old
        /// top and panel is the new one; for a pop, Last() is the leaving panel and panel is the
        /// destination. If the animated object was deactivated, polling stops without updating the
        /// stack.
        /// </summary>
        private IEnumerator CheckState(Animator anim, bool pop, GameObject panel) {
            yield return new WaitForSeconds(0.1f);
            UIManagerPanel fromPanel = stack.Last().GetComponent<UIManagerPanel>();
            UIManagerPanel toPanel = panel.GetComponent<UIManagerPanel>();
            if(anim.gameObject.activeSelf) {
                if(anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 1 && !anim.IsInTransition(0)) {
                    _isAnimating = false;
                    if(pop) {
                        StartCoroutine(Removed(fromPanel, toPanel));
                    } else {
                        StartCoroutine(Added(fromPanel, toPanel));
                    }
                } else {
                    _isAnimating = true;
                    StartCoroutine(CheckState(anim, pop, panel));
                }
            } else {
                _isAnimating = false;
            }
        }

        private IEnumerator Added(UIManagerPanel fromPanel, UIManagerPanel toPanel) {
            // The previous top's Content stays visible only under an overlay; otherwise it is
            // hidden until a pop re-enables it.
            fromPanel.transform.Find("Content").gameObject.SetActive(toPanel.isOverlay);
            stack.Add(toPanel.gameObject);
            
            yield return new WaitForFixedUpdate();
            
            toPanel.ViewDidAppear(false);
            toPanel.transform.SetAsLastSibling();
            // Only full panels go under the nav bar; overlays stay last so they draw over it.
            if(!toPanel.isOverlay)
                uiNavigationBar.transform.SetAsLastSibling();
            toPanel.UpdateInputs();
            uiNavigationBar.UpdateNavBar(toPanel);
        }

        /// <summary>
        /// The leaving panel is deactivated and dropped from the stack first; its ViewDidDisappear
        /// and the destination's ViewDidAppear(true) run after one physics step.
        /// </summary>
        private IEnumerator Removed(UIManagerPanel fromPanel, UIManagerPanel toPanel) {
            fromPanel.gameObject.SetActive(false);
            stack.Remove(fromPanel.gameObject);

            yield return new WaitForFixedUpdate();
            
            fromPanel.ViewDidDisappear();
            toPanel.ViewDidAppear(true);
            uiNavigationBar.transform.SetAsLastSibling();
            toPanel.UpdateInputs();
            uiNavigationBar.UpdateNavBar(toPanel);
        }
    }
}
