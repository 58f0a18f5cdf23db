using Newtonsoft.Json;

namespace ZenneNo.Shared.Archive
{
    [JsonObject]
    public class TransformSerializable
    {
        /// <summary>
        /// The position of the object in world space.
        /// </summary>
        [JsonProperty]
        public Vec3 Position { get; set; }
        /// <summary>
        /// The rotation of the object in world space ( as a quaternion ).
        /// </summary>
        [JsonProperty]
        public Quat Rotation { get; set; }
        /// <summary>
        /// The scale of the object in world space.
        /// </summary>
        [JsonProperty]
        public Vec3 Scale { get; set; }
        /// <summary>
        /// Indicates if the object was visible or not.
        /// </summary>
        [JsonProperty]
        public bool IsVisible { get; set; }

        /// <summary>
        /// Fields are written as lowercase x, y, z, w in the JSON.
        /// </summary>
        public struct Quat
        {
            public float x;
            public float y;
            public float z;
            public float w;
        }

        /// <summary>
        /// A struct, so an absent position or scale reads back as all zeros, not null.
        /// </summary>
        public struct Vec3
        {
            public float x;
            public float y;
            public float z;
        }
    }
}
