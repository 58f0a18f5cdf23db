namespace ZenneNo.Shared
{
    /// <summary>
    /// Explicit values let the scope be stored as a number; keep them fixed. The launcher names
    /// each value in several ways, so the names after the first four share their values.
    /// </summary>
    public enum LessonShareScope
    {
        Not_Uploaded_Yet = 0,
        Uploaded_Ready_To_Share = 1,
        Uploaded_Shared_Org = 2,
        Uploaded_Shared_Public = 3,

        NotShared = Not_Uploaded_Yet,
        None = Not_Uploaded_Yet,
        Owner = Uploaded_Shared_Org,
        Unlisted = Uploaded_Ready_To_Share,
        Users = Uploaded_Ready_To_Share,
        Organisation = Uploaded_Shared_Org,
        OrganisationAll = Uploaded_Shared_Org,
        Public = Uploaded_Shared_Public,
        AnyoneWithLink = Uploaded_Shared_Public
    }
}
