namespace ZenneNo.Shared
{
    /// <summary>
    /// Explicit values let the scope be stored as a number; keep them fixed.
    /// </summary>
    public enum LessonShareScope
    {
        Not_Uploaded_Yet = 0,
        Uploaded_Ready_To_Share = 1,
        Uploaded_Shared_Org = 2,
        Uploaded_Shared_Public = 3
    }
}
