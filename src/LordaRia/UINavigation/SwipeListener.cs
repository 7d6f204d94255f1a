/*
 * Turns touch input into tap and swipe UnityEvents. Each frame, Update runs TouchControls over
 * every active touch. A Began phase resets the gesture to a tap. Moved phases reclassify it once
 * the finger passes deadZone. An Ended phase fires exactly one event for the last classification.
 * All touches write the same three private fields, so simultaneous fingers share one gesture
 * state.
 */
using UnityEngine;
using UnityEngine.Events;

namespace LordaRia.UINavigation {
    public class SwipeListener: MonoBehaviour {
        /// <summary>
        /// Classification of the gesture in progress; it stays TAP until a move crosses deadZone,
        /// and the value held at Ended picks the event.
        /// </summary>
        private enum movement_t {
            TAP,
            LEFT,
            RIGHT,
            UP,
            DOWN
        }
        public bool                detectUpDown;
        public UnityEvent          tap;
        public UnityEvent          swipeLeft;
        public UnityEvent          swipeRight;
        public UnityEvent          swipeUp;
        public UnityEvent          swipeDown;

        /// <summary>
        /// Distance a finger must travel from the current reference point, in the same screen units
        /// as Touch.position, before a move counts as a swipe; with 20, a 15-unit drag still ends
        /// as a tap.
        /// </summary>
        public float               deadZone = 20;

        private Vector2            _fingerStart;
        private Vector2            _fingerEnd;
        private movement_t         _movement;

        void Update() {
            TouchControls();   
        }

        //For debugging in the editor
        private void KeyControls() {
            // Stands in for gestures with keys: Space is a tap and the arrow keys are swipes; the
            // else-if chain fires at most one event per call.
            if(Input.GetKeyDown(KeyCode.Space)) {
                tap.Invoke();
            } else if(Input.GetKeyDown(KeyCode.LeftArrow)) {
                swipeLeft.Invoke();
            } else if(Input.GetKeyDown(KeyCode.RightArrow)) {
                swipeRight.Invoke();
            } else if(Input.GetKeyDown(KeyCode.UpArrow)) {
                swipeUp.Invoke();
            } else if(Input.GetKeyDown(KeyCode.DownArrow)) {
                swipeDown.Invoke();
            }
        }

        private void TouchControls() {
            foreach(Touch touch in Input.touches) {
                // A new touch starts as a tap with both points at the contact position, discarding
                // whatever the previous gesture left behind.
                if(touch.phase == TouchPhase.Began) {
                    _movement    = movement_t.TAP;
                    _fingerStart = touch.position;
                    _fingerEnd   = touch.position;
                }
                if(touch.phase == TouchPhase.Moved) {
                    _fingerEnd = touch.position;
                    // Example: start (100,100), finger at (110,140) gives a distance of about
                    // 41.2, so it classifies; |dx|=10 < |dy|=40 with detectUpDown set gives UP,
                    // and without it dx>0 gives RIGHT.
                    if(Vector2.Distance(_fingerStart, _fingerEnd) > deadZone) {
                        // Equal horizontal and vertical travel, or detectUpDown being false, falls
                        // to the horizontal branch, so vertical swipes are only reported when
                        // enabled.
                        if(Mathf.Abs(_fingerStart.x - _fingerEnd.x) < Mathf.Abs(_fingerStart.y - _fingerEnd.y) && detectUpDown) {
                        if(_fingerEnd.y - _fingerStart.y > 0) {
                                _movement = movement_t.UP;
                            }
                            else {
                                _movement = movement_t.DOWN;
                            }
                        }
                        else {
                            if(_fingerEnd.x - _fingerStart.x > 0) {
                                _movement = movement_t.RIGHT;
                            }
                            else {
                                _movement = movement_t.LEFT;
                            }
                        }
                        // Moving the reference point makes the next classification relative to
                        // this position, so a drag right that then comes back left far enough ends
                        // as LEFT: the last segment wins.
                        _fingerStart = touch.position;
                    }
                }
                // Stationary and Canceled phases fire nothing; only Ended dispatches, so a
                // cancelled touch produces no event.
                if(touch.phase == TouchPhase.Ended) {
                    switch(_movement) {
                        case movement_t.TAP:
                            tap.Invoke();
                            break;
                        case movement_t.LEFT:
                            swipeLeft.Invoke();
                            break;
                        case movement_t.RIGHT:
                            swipeRight.Invoke();
                            break;
                        case movement_t.UP:
                            swipeUp.Invoke();
                            break;
                        case movement_t.DOWN:
                            swipeDown.Invoke();
                            break;
                    }
                    _fingerStart = Vector2.zero;
                    _fingerEnd   = Vector2.zero;
                }                
            }
        }
    }
}
