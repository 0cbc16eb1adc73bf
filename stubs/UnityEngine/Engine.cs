// Stand-in for the rest of Unity's engine API that the game calls: Application (with this
// stand-in's own frame call), Debug, Mathf, Camera, Input, Screen, LightmapSettings and TextAsset.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Application
    {
        static bool _quit;

        /// <summary>Settable here (Unity's is fixed) so that a test or a first install can pick the folder.</summary>
        public static string persistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "PersistentData");
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static void Quit() { _quit = true; }

        /// <summary>The stand-in's own frame call: runs one frame, and false once Quit has ended the game.</summary>
        public static bool RunFrame()
        {
            MonoBehaviour.RunFrame();
            if (!_quit) return true;
            _quit = false;
            foreach (GameObject go in GameObject.all.ToArray()) Object.Destroy(go);
            return false;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogException(Exception exception) { Console.WriteLine(exception); }
    }

    public static class Mathf
    {
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static float Ceil(float f) { return (float)Math.Ceiling(f); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
    }

    public class Camera : Component
    {
        public int eventMask { get; set; } = -1;

        public static Camera[] allCameras
        {
            get { return GameObject.all.Select(g => g.GetComponent<Camera>()).Where(c => c != null).ToArray(); }
        }
    }

    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public static class Input
    {
        /// <summary>A desktop has no orientation sensor.</summary>
        public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Unknown; } }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        public static ScreenOrientation orientation { get; set; }
        public static int sleepTimeout { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
    }

    public enum LightmapsMode { NonDirectional, CombinedDirectional }

    public static class LightmapSettings
    {
        public static LightmapsMode lightmapsMode { get; set; }
    }

    public class TextAsset : Object
    {
        public TextAsset(byte[] bytes) { this.bytes = bytes; }
        public byte[] bytes { get; private set; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : MonoBehaviour
    {
        public float matchWidthOrHeight { get; set; }
    }
}
