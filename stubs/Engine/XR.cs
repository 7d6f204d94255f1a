// Stand-in for Unity's UnityEngine.XR: the XR settings and the head tracking that the host feeds.
// Not Unity's code.
namespace UnityEngine.XR
{
    public enum XRNode { LeftEye, RightEye, CenterEye, Head }

    public static class XRSettings
    {
        public static bool enabled;
        public static string loadedDeviceName = string.Empty;
        public static string[] supportedDevices = { "None", "cardboard" };

        public static void LoadDeviceByName(string deviceName) { loadedDeviceName = deviceName; }
    }

    public static class InputTracking
    {
        /// <summary>The head's rotation as the device reports it; set by the host.</summary>
        public static Quaternion headRotation = Quaternion.identity;
        static Quaternion _origin = Quaternion.identity;

        public static void Recenter() { _origin = Quaternion.Euler(0, headRotation.eulerAngles.y, 0); }
        public static Quaternion GetLocalRotation(XRNode node) { return Quaternion.Inverse(_origin) * headRotation; }
    }
}
