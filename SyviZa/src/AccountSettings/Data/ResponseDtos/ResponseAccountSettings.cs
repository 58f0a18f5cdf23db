/*
 * Settings as the server returns them, with the same four sections and member names as the request
 * types but with non-nullable values, so a number or flag that is never set stays 0 or false.
 * ResponseAccountSettings is a struct that AccountSettingsResponse wraps as nullable, yet the
 * sections inside it are classes and can still be null.
 */
namespace SyviZa.AccountSettings.Data.ResponseDtos {
    public struct ResponseAccountSettings {
        public AccessibilitySettings AccessibilitySettings { get; set; }
        public VRSettings VRSettings { get; set; }
        public GraphicsSettings GraphicsSettings { get; set; }
        public AudioSettings AudioSettings { get; set; }
    }

    public class AccessibilitySettings {
        public bool TooltipsEnabled { get; set; }
        public string LocalisationFile { get; set; }
    }

    public class VRSettings {
        public int HomePanelLocation { get; set; }
        public int Movement { get; set; }
        public int Rotation { get; set; }
    }

    public class GraphicsSettings {
        public bool WindowedModeActive { get; set; }
        public Vector2 ScreenResolution { get; set; }
        public Vector2 BroadcastResolution { get; set; }
    }

    public class AudioSettings {
        public float MasterVolume { get; set; }
        public float VoiceVolume { get; set; }
        public float MediaVolume { get; set; }
        public bool MasterVolumeMuted { get; set; }
        public bool VoiceVolumeMuted { get; set; }
        public bool MediaVolumeMuted { get; set; }
        public bool MicMutedByDefault { get; set; }
        public string AudioInputDevice { get; set; }
        public string AudioOutputDevice { get; set; }
    }

    /// <summary>
    /// These coordinates default to 0, but only once a Vector2 instance exists; the
    /// ScreenResolution and BroadcastResolution references themselves may be null.
    /// </summary>
    public class Vector2 {
        public float X { get; set; }
        public float Y { get; set; }
    }
}
