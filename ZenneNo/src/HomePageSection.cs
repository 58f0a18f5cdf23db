/*
 * Data for home page sections: a section is a title with an observable list of cards. A card
 * carries text, a link and a thumbnail, and exposes a command that opens its link.
 */
using ZenneNo.Shared;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ZenneNo
{
    public class HomePageSectionData
    {
        public HomePageSectionData() { }

        public string Title { get; set; }

        public ObservableCollection<SectionCardData> Cards { get; set; }
    }

    public class SectionCardData
    {
        public SectionCardData()
        {
            RunCommand = new DelegateCommand(Run, CanRun);
        }

        public string Title { get; set; }
        public string Summary { get; set; }
        public string URL { get; set; }
        private string m_ThumbnailURL;
        public string ThumbnailURL { 
            get => m_ThumbnailURL; 
            // Setting the URL builds Thumbnail at once, so the value must be an absolute URI. new
            // Uri throws for a null or relative string.
            set 
            { 
                m_ThumbnailURL = value;
                Thumbnail = new BitmapImage();
                Thumbnail.BeginInit();
                Thumbnail.UriSource = new Uri(m_ThumbnailURL);
                Thumbnail.EndInit();
            } 
        }

        public BitmapImage Thumbnail { get; set; }
        public ICommand RunCommand { get; set; }

        public void Run(object param)
        {
            UrlHelper.LaunchUrl(URL);
        }
        
        /// <summary>
        /// True only for a non-empty URL. A null URL throws here.
        /// </summary>
        public bool CanRun(object param)
        {
            return URL.Length > 0;
        }
    }
}
