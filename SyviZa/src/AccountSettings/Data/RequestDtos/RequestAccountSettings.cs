/*
 * Request body types for updating account settings, grouped into accessibility, VR, graphics and
 * audio sections. Every value member is nullable, and the sections and strings are references, so
 * any of them can be left null. The class names match the response types in the ResponseDtos
 * namespace, so code that imports both namespaces must qualify them.
 */
namespace SyviZa.AccountSettings.Data.RequestDtos {
    public class RequestAccountSettings {
        public AccessibilitySettings AccessibilitySettings { get; set; }
        public VRSettings VRSettings { get; set; }
        public GraphicsSettings GraphicsSettings { get; set; }
        public AudioSettings AudioSettings { get; set; }
    }

    public class AccessibilitySettings {
        public bool? TooltipsEnabled { get; set; }
        public string LocalisationFile { get; set; }
    }

    public class VRSettings {
        public int? HomePanelLocation { get; set; }
        public int? Movement { get; set; }
        public int? Rotation { get; set; }
    }

    public class GraphicsSettings {
        public bool? WindowedModeActive { get; set; }
        /// <summary>
        /// Vector2 here is a class with nullable coordinates, so a null resolution and a resolution
        /// whose X and Y are null are two different states.
        /// </summary>
        public Vector2 ScreenResolution { get; set; }
        public Vector2 BroadcastResolution { get; set; }
    }

    public class AudioSettings {
        public float? MasterVolume { get; set; }
        public float? VoiceVolume { get; set; }
        public float? MediaVolume { get; set; }
        public bool? MasterVolumeMuted { get; set; }
        public bool? VoiceVolumeMuted { get; set; }
        public bool? MediaVolumeMuted { get; set; }
        public bool? MicMutedByDefault { get; set; }
        public string AudioInputDevice { get; set; }
        public string AudioOutputDevice { get; set; }
    }

    public class Vector2 {
        public float? X { get; set; }
        public float? Y { get; set; }
    }
}
