/*
 * Switches the device between a portrait flat view and a landscape Cardboard stereo view, and can
 * separately drive the camera from head tracking without stereo. EnableCardboard starts a
 * coroutine that forces landscape, waits frame by frame until the screen reports a landscape
 * orientation, loads the "cardboard" XR device and enables XR a frame later. DisableCardboard
 * stops that coroutine and runs the reverse: it unloads the device, zeroes the stereo cameras and
 * returns to portrait. Start checks the XR device list, queues a recenter, claims the shared
 * instance and applies the start-up mode. Update copies head rotation only while tracking is on
 * and stereo is off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

namespace LordaRia.XR
{
    /// <summary>
    /// Switches one camera between normal and stereo viewing. Only the first instance to reach
    /// Start, or the one INSTANCE finds before then, is registered as the shared instance.
    /// </summary>
    public class CardboardCamera : MonoBehaviour
    {
        #region Private Variables

        /// <summary>
        /// Set by Start, or lazily by INSTANCE when it finds a camera first.
        /// </summary>
        private static CardboardCamera _INSTANCE;

        /// <summary>
        /// Fetched in Reset; DisableCardboard dereferences it, so Reset must have run first, which
        /// Start ensures.
        /// </summary>
        private Camera _cameraComponent;
        #endregion

        #region Public Variables
        /// <summary>
        /// Set when the switch is requested, not when its coroutine finishes, so
        /// ChangeCardboardStatus toggles on intent.
        /// </summary>
        public bool isCardboardEnabled;
        public bool isCardboardEnabledOnStart;
        public bool trackingEnabled;
        

        [System.Serializable]
        public struct videoObjects_t
        {
            public Transform objectToCenter;
            public Vector3 rotationOffset;

        }

        /// <summary>
        /// On DoRecenter, each object is turned to this camera's world rotation plus its offset.
        /// </summary>
        public List<videoObjects_t> objectsToRecenter = new List<videoObjects_t>();

        public static CardboardCamera INSTANCE
        {
            get
            {
                // Unity's overloaded bool check treats a destroyed instance as missing, so a fresh
                // search runs.
                if (!_INSTANCE)
                {
                    _INSTANCE = FindObjectOfType<CardboardCamera>();
                }
                return _INSTANCE;
            }
        }

        #endregion

        #region Public Methods
        public void EnableCardboard(bool displayError = false)
        {
            StartCoroutine(SwitchToVR());
            isCardboardEnabled = true;
        }

        IEnumerator SwitchToVR()
        {
            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = false;
            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;

            // Waits one frame per attempt; starting in portrait, it requests landscape left,
            // yields and checks again next frame. Landscape right also ends the loop.
            while (Screen.orientation != ScreenOrientation.LandscapeLeft && Screen.orientation != ScreenOrientation.LandscapeRight)
            {
                Debug.Log("Screen.orientation = " + Screen.orientation + " -> ScreenOrientation.LandscapeLeft…");
                Screen.orientation = ScreenOrientation.LandscapeLeft;
                yield return null;
            }

            XRSettings.LoadDeviceByName("cardboard");
            // The device load completes at the end of the frame, so XR is enabled on the next one.
            yield return null;
            XRSettings.enabled = true;
        }

        public void DisableCardboard(bool displayError = false)
        {
            // A switch to VR still waiting for landscape must not load the stereo device later.
            StopAllCoroutines();
            StartCoroutine(SwitchOutOfVr());
            isCardboardEnabled = false;

            _cameraComponent.ResetAspect();
        }

        IEnumerator SwitchOutOfVr()
        {
            XRSettings.LoadDeviceByName(string.Empty);
            // Lets the unload take effect before the cameras are zeroed.
            yield return null;
            ResetCameras();
            Screen.autorotateToLandscapeLeft = false;
            Screen.autorotateToLandscapeRight = false;
            Screen.autorotateToPortrait = true;
            Screen.autorotateToPortraitUpsideDown = false;
            Screen.orientation = ScreenOrientation.Portrait;
        }

        void ResetCameras()
        {
            //This loop will reset ALL cameras in the project that are:
            // a.) Enabled
            // b.) Rendering to a stereo eye
            for (int i = 0; i < Camera.allCameras.Length; i++)
            {
                Camera c = Camera.allCameras[i];
                // Cameras that are disabled or render to no eye keep their pose.
                if (c.enabled && c.stereoTargetEye != StereoTargetEyeMask.None)
                {
                    c.transform.localPosition = Vector3.zero;
                    c.transform.localRotation = Quaternion.identity;
                }
            }
        }

        public void ChangeCardboardStatus()
        {
            if (isCardboardEnabled)
            {
                DisableCardboard();
            }
            else
            {
                EnableCardboard();
            }
        }

        public void EnableTracking()
        {
            // The device is loaded but XR stays off, giving rotation data without the split view;
            // Update applies it.
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            XRSettings.LoadDeviceByName("cardboard");
            XRSettings.enabled = false;
            trackingEnabled = true;
        }

        public void DisableTracking()
        {
            XRSettings.LoadDeviceByName(string.Empty);
            Screen.orientation = ScreenOrientation.Portrait;
            trackingEnabled = false;
            // Clears the last rotation Update copied from tracking.
            transform.localEulerAngles = Vector3.zero;
            transform.localPosition = Vector3.zero;
        }

        //Recenter, useful at the start of the level, call this on a delay
        public void RecenterView(float recenterDelay)
        {
            // Invoke finds the method by name, so DoRecenter must keep this name.
            Invoke("DoRecenter", recenterDelay);
        }

        //Recenter, useful at the start of the level
        public void DoRecenter()
        {
            InputTracking.Recenter();

            foreach (videoObjects_t objectTr in objectsToRecenter)
            {
                // With a camera yaw of 90 and an offset of (0, 180, 0), the object ends at yaw
                // 270.
                objectTr.objectToCenter.eulerAngles = transform.eulerAngles;
                objectTr.objectToCenter.eulerAngles += objectTr.rotationOffset;
            }
        }

        #endregion

        public void Reset()
        {
            _cameraComponent = GetComponent<Camera>();

            List<string> _supportedDevices = new List<string>();

            foreach (string device in XRSettings.supportedDevices)
            {
                _supportedDevices.Add(device);
            }

            // Matching is case-sensitive: "cardboard" in lower case and "None" capitalised.
            if (!_supportedDevices.Contains("cardboard") || !_supportedDevices.Contains("None"))
            {
                Debug.LogError("Please make sure that both \"None\" and \"Cardboard\" are in the XR Device List in the Project Settings");
            }

            // Queues a recenter one second later each time Reset runs.
            RecenterView(1f);
        }

        void Start()
        {
            Reset();

            // Reset has already run for a duplicate camera, so a recenter is still queued. INSTANCE
            // may have found this camera before its Start.
            if (_INSTANCE != null && _INSTANCE != this)
            {
                Debug.LogError("There is already a Cardboard Camera in the scene");

                return;
            }

            _INSTANCE = this;

            // Starts flat; EnableCardboard turns XR back on only after landscape is reached.
            XRSettings.enabled = false;

            if (isCardboardEnabledOnStart)
            {
                EnableCardboard();
            }
            else
            {
                DisableCardboard();
            }
        }

        void Update()
        {
            // In stereo mode XR moves the camera itself, so the copy runs only for tracking
            // without stereo.
            if (!isCardboardEnabled && trackingEnabled)
            {
                transform.localRotation = InputTracking.GetLocalRotation(XRNode.CenterEye);
            }
            // Position is pinned every frame, so only rotation ever changes.
            transform.localPosition = Vector3.zero;
        }

    }
}
