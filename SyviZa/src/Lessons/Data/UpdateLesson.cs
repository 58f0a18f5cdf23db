/*
 * PATCH body for a lesson; the nullable flags and length let a caller leave them unset, and they
 * are then sent as JSON null.
 */
namespace SyviZa.Lessons.Data
{
    public struct UpdateLesson
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool? Uploaded { get; set; }
        public long? ContentLength { get; set; }
        public string[] Tags { get; set; }
        public string[] Attachments { get; set; }
        public string[] Thumbnails { get; set; }
        public bool? IsPublic { get; set; }
    }
}
