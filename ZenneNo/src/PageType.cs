/*
 * A plain enum whose members number from zero in the order declared.
 */
namespace ZenneNo
{
    public enum PageType
    {
        /// <summary>
        /// Zero, so unset PageType fields default to None.
        /// </summary>
        None,
        LandingPage,
        InitLoading,
        Home,
        EdifyTeacher,
        MyLibrary,
        EdifyLibrary,
        ReleaseNotes,
        LessonInfo,
        Events,
        EventEdit,
        PastEvents,
    }
}
