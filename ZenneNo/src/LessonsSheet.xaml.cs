/*
 * Runs the library page's featured carousel, which shows the first image of each lesson in
 * Data.Instance.OrderedLessonsOnCarousel. When the carousel moves, the new position picks the
 * lesson at the same index in that list, and its title, strapline and update flag fill the hero
 * text. The open button asks Data to show the full details for that lesson, with going back
 * allowed. Opening the page fetches favourite lessons and leaving it resets the lesson selection.
 */
using ZenneNo.Shared;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ZenneNo
{
    public partial class LessonsSheet : UserControl
    {
        /// <summary>
        /// Built once and kept, so reopening the carousel reuses the same images; the order matches
        /// OrderedLessonsOnCarousel, which ImageChanged depends on.
        /// </summary>
        private List<BitmapImage> m_CarouselImages;
        /// <summary>
        /// Null until the carousel first reports a position, and the open button does nothing while
        /// it is null.
        /// </summary>
        private Lesson m_LessonOnCarousel;

        public LessonsSheet()
        {
            InitializeComponent();
            InitialiseCarousel();

            PagesManager.Instance.OnChangePage += OnPageOpened;

            // These sources outlive the sheet and hold it, so it leaves them when its window closes
            Loaded += (sender, e) => Window.GetWindow(this).Closed += OnWindowClosed;
        }

        private void OnWindowClosed(object sender, System.EventArgs e)
        {
            Carousel.OnDisplayValueChanged -= ImageChanged;

            PagesManager.Instance.OnChangePage -= OnPageOpened;
        }

        private void InitialiseCarousel()
        {
            if (m_CarouselImages is null)
            {
                m_CarouselImages = new List<BitmapImage>();
                foreach (Lesson lesson in Data.Instance.OrderedLessonsOnCarousel)
                {
                    // Requires each carousel lesson to have at least one image.
                    m_CarouselImages.Add(lesson.Images[0]);
                }
            }

            // The handler is attached before Initialise, so a position reported while the carousel
            // is set up still updates the hero text.
            Carousel.OnDisplayValueChanged += ImageChanged;
            Carousel.Initialise(m_CarouselImages);
        }

        private void OnPageOpened(PageType opened, PageType closed)
        {
            if (opened == PageType.MyLibrary)
            {
                OnOpen();
            }
            else if (closed == PageType.MyLibrary)
            {
                OnClose();
            }
        }

        private void OnOpen()
        {
            LessonsHandler.FetchFavouriteLessons();
        }

        private void OnClose()
        {
            LessonsHandler.ResetSelection();
        }

        /// <summary>
        /// The id is a position in the carousel; ids past the end of the lesson list are ignored
        /// and the text stays as it was.
        /// </summary>
        private void ImageChanged(int id)
        {
            List<Lesson> orderedLessons = Data.Instance.OrderedLessonsOnCarousel.ToList();
            if(id >= orderedLessons.Count)
            {
                return;
            }

            Lesson il = orderedLessons[id];
            if (il is not null)
            {
                m_LessonOnCarousel = il;
                UpdateUI(il);
            }
        }

        private void UpdateUI(Lesson lesson)
        {
            UpdateAvailableText.Visibility = lesson.HasUpdate ? Visibility.Visible : Visibility.Hidden;
            UpdateAppName.Text = lesson.Title;
            MultiLineHeroDescription.Text = lesson.Strapline;
        }

        private void OpenButton_Clicked(object sender, RoutedEventArgs e)
        {
            if (m_LessonOnCarousel is not null)
            {
                Data.Instance.DisplayLessonInfo(m_LessonOnCarousel, true);
            }
        }
    }
}
