using System.Collections.Generic;

namespace ZenneNo.Shared
{
    /// <summary>
    /// One entry of the home page media list: the addresses of the section files, in the order
    /// they are shown.
    /// </summary>
    public class HomePageStorageData
    {
        public List<string> sectionUrls { get; set; }
    }

    /// <summary>
    /// A home page section as its file holds it: a title and its cards.
    /// </summary>
    public class HomePageSectionData
    {
        public string Title { get; set; }
        public List<SectionCardData> Cards { get; set; }
    }

    /// <summary>
    /// A card links to URL and shows the image at ThumbnailURL.
    /// </summary>
    public class SectionCardData
    {
        public string Title { get; set; }
        public string Summary { get; set; }
        public string URL { get; set; }
        public string ThumbnailURL { get; set; }
    }
}
