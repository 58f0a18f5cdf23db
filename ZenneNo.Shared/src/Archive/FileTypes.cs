/*
 * Members take implicit values by position, Image 0 through EnvironmentVolume 20, so inserting or
 * reordering one renumbers every later member and any stored numbers.
 */
namespace ZenneNo.Shared.Archive
{
    public enum FileTypes
    {
        Image,
        Audio,
        Video,
        PDF,
        Model,
        Image360,
        NonMedia,
        Annotations,
        Environments,
        Websites,
        Notes,
        BroadcastCamera,
        None,
        Dicom,
        Waypoints,
        ForgeItem,
        Portals,
        Gallery,
        ZoneMetaData,
        AssetBundle,
        EnvironmentVolume,
    }
}
