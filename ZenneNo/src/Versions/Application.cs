/*
 * Serializable data holders describing an application and its versions; RegistryAccess fills the
 * Id, name, description, content type, sort priority and a single version from the registry.
 */
using System;

namespace ZenneNo.Versions
{
    [Serializable]
    public class ApplicationVersion
    {
        public string DownloadUrl;
        public string VersionInfo;
        public string ExecutableName;
    }

    [Serializable]
    public class Application
    {
        public string Id;
        public string Description;
        public string ApplicationName;
        public string CreatedDate;
        public ApplicationVersion[] Versions { get; set; }
        public string ContentType;
        public bool IsLesson;
        public bool HasUpdate;
        public bool IsInstalled;
        public int SortPriority;
    }
}
