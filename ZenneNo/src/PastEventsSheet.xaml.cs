/*
 * Shows the past events as a filtered, sorted list, working like EventsSheet with the IsPast test
 * reversed. It reacts to page changes and to EventsHandler's list notifications, and each leads to
 * EventListUpdated so the bindings re-read VisibleEvents and TagsComboBoxContent. Opening it only
 * resets the filters and works from the event list already held, with no access check or online
 * fetch. It also fills each shown event's ThumbnailBytes from a thumbnail file in the cache
 * directory when one exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SyviZa.Events.Data;

namespace ZenneNo
{
    /// <summary>
    /// Interaction logic for PastEventsSheet.xaml
    /// </summary>
    public partial class PastEventsSheet : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Read by SortedEvents; All has no case there and filters nothing.
        /// </summary>
        enum AccessFilter
        {
            All,
            Private,
            Public,
            Invites
        }


        public IEnumerable<Event> VisibleEvents => SortedEvents();
        public IEnumerable<string> TagsComboBoxContent => GetTagsComboBoxContent();


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        
        /// <summary>
        /// Starts as All and is changed only by the toggle handlers.
        /// </summary>
        private AccessFilter m_AccessFilter;


        public PastEventsSheet ()
        {
            InitializeComponent();

            InvitesToggle.Visibility = Visibility.Collapsed; // HIDDEN CURRENTLY

            // Subscribe to the global page change event
            PagesManager.Instance.OnChangePage += OnPageOpened;
            // There is no sync-request or projects-loading subscription here, unlike the
            // upcoming-events sheet.
            EventsHandler.OnEventsListFetched += OnEventsListFetched;
            EventsHandler.OnEventAdded += OnEventAdded;
            EventsHandler.OnEventRemoved += OnEventRemoved;
            EventsHandler.OnEventUpdated += OnEventUpdated;

            // These sources outlive the sheet and hold it, so it leaves them when its window closes
            Loaded += ( sender, e ) => Window.GetWindow(this).Closed += OnWindowClosed;
        }

        /// <summary>
        /// Removes the page handler and the same four EventsHandler handlers added in the
        /// constructor, so the two lists must stay matched.
        /// </summary>
        private void OnWindowClosed ( object sender, EventArgs e )
        {
            PagesManager.Instance.OnChangePage -= OnPageOpened;
            EventsHandler.OnEventsListFetched -= OnEventsListFetched;
            EventsHandler.OnEventAdded -= OnEventAdded;
            EventsHandler.OnEventRemoved -= OnEventRemoved;
            EventsHandler.OnEventUpdated -= OnEventUpdated;
        }        

        /// <summary>
        /// Opening Events or the editor hides this sheet, as does leaving PastEvents for any other
        /// page.
        /// </summary>
        private void OnPageOpened ( PageType opened, PageType closed )
        {
            // Did we open ?
            if ( opened == PageType.PastEvents )
                OnOpen();

            // Did we close ?
            else if ( opened == PageType.EventEdit || opened == PageType.Events ) // The event is a fake page, acts like its hosted
                OnClose();

            else if ( closed == PageType.PastEvents )
                OnClose();
        }

        private void OnOpen ()
        {
            AllToggle.IsChecked = true;
            PublicToggle.IsChecked = false;
            PrivateToggle.IsChecked = false;
            InvitesToggle.IsChecked = false;
            // Resets the filter field and the tag choice as well; the null arguments are unread.
            AllEvents_OnClick(null, null);


            Visibility = Visibility.Visible;

            // If we have the event thumbnail and it haven't already been loaded : Load it and add to cache
            foreach ( Event ev in VisibleEvents )
            {
                // The filters were just reset to All and Any, so VisibleEvents here spans every
                // past event. Events without a thumbnail are skipped.
                if ( ev.Thumbnail == null)
                    continue;

                // If the cache directory can't be had, this event keeps whatever ThumbnailBytes it
                // already had.
                string thumbnailPath = EventsHandler.GetOrCreateThumbnailCacheDirectory(out bool success);
                if (!success )
                    continue;

                // Example: a LocalPath ending in /img/cover.png gives cover.png, which is looked
                // up as the cache directory plus "/cover.png".
                string filename = System.IO.Path.GetFileName(ev.Thumbnail.LocalPath);
                string cachedPath = thumbnailPath + "/" + filename;

                // A missing cache file leaves ThumbnailBytes unchanged, and an existing one is
                // read again on every open.
                if (File.Exists(cachedPath))
                {
                    byte[] jsonBytes = File.ReadAllBytes(cachedPath);
                    ev.ThumbnailBytes = jsonBytes;
                }
            }
        }

        private void OnClose ()
        {
            Visibility = Visibility.Collapsed;
        }


       

        /// <summary>
        /// Index 0 is "Any", so switching the access filter drops any tag filter.
        /// </summary>
        private void AllEvents_OnClick ( object sender, RoutedEventArgs e )
        {
            m_AccessFilter = AccessFilter.All;
            TagsCombobox.SelectedIndex = 0;

            EventListUpdated();
        }

        private void OnEventsListFetched ()
        {
            EventListUpdated();
        }

        /// <summary>
        /// The event argument is unused; every change triggers a full refresh.
        /// </summary>
        private void OnEventAdded ( Event e )
        {
            EventListUpdated();
        }

        private void OnEventRemoved ( Event e )
        {
            EventListUpdated();
        }

        private void OnEventUpdated ( Event e )
        {
            EventListUpdated();
        }

        private void PrivateEvents_OnClick ( object sender, RoutedEventArgs e )
        {
            m_AccessFilter = AccessFilter.Private;
            TagsCombobox.SelectedIndex = 0;

            EventListUpdated();
        }

        private void PublicEvents_OnClick ( object sender, RoutedEventArgs e )
        {
            m_AccessFilter = AccessFilter.Public;
            TagsCombobox.SelectedIndex = 0;

            EventListUpdated();
        }

        private void InvitesEvents_OnClick ( object sender, RoutedEventArgs e )
        {
            m_AccessFilter = AccessFilter.Invites;
            TagsCombobox.SelectedIndex = 0;

            EventListUpdated();
        }

        /// <summary>
        /// A null sheet is ignored, and a toggle with IsChecked null would make .Value throw.
        /// </summary>
        private static void SyncSheet ( RadioButton toggle, UIElement sheet )
        {
            if ( sheet == null )
                return;

            sheet.Visibility = toggle.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
        }

        // SORT BY COMBOBOX CHANGED
        private void SortBy_OptionChanged ( object sender, SelectionChangedEventArgs e )
        {
            // Sort order doesn't affect tags, so only the list is re-read.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("VisibleEvents"));
        }

        // TAGS BY COMBOBOX CHANGED
        private void Tags_OptionChanged ( object sender, SelectionChangedEventArgs e )
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("VisibleEvents"));
        }



        /// <summary>
        /// Deferred query that runs when the binding enumerates it and reads the comboboxes at that
        /// moment. A tag filter needs an exact Text match.
        /// </summary>
        public IEnumerable<Event> SortedEvents ()
        {
            IEnumerable<Event> events = EventsHandler.EventsList.Where(x => x.IsPast);

            // Applies filters conditions - Tag
            if ( TagsCombobox.SelectedIndex > 0 )
                events = events.Where(x => x.Tags.Any(t => t.Text == TagsCombobox.SelectedValue as string));

            // Applies filters conditions - Access
            switch ( m_AccessFilter )
            {
                case AccessFilter.Public:
                    events = events.Where(x => x.IsPublic);
                    break;
                case AccessFilter.Private:
                    // Private means any event whose IsPublic is false.
                    events = events.Where(x => x.IsPublic == false);
                    break;
                case AccessFilter.Invites:
                    events = events.Where(x => x.InvitationPending);
                    break;
            }


            // Apply sorting
            switch ( SortByCombobox.SelectedIndex )
            {
                // Index 0 and any unknown index, including -1, sort by start date. Indexes 1 and 2
                // sort by title ascending and descending, 3 puts the newest creation first and 4
                // the oldest first.
                case 0:
                    return events.OrderBy(x => x.StartDate);

                case 1:
                    return events.OrderBy(x => x.Title);

                case 2:
                    return events.OrderByDescending(x => x.Title);

                case 3:
                    return events.OrderByDescending(x => x.CreationDate);

                case 4:
                    return events.OrderBy(x => x.CreationDate);

                default:
                    return events.OrderBy(x => x.StartDate);
            }
        }

        /// <summary>
        /// "Any" comes first so it matches index 0, followed by each distinct tag text from past
        /// events in first-seen order.
        /// </summary>
        public IEnumerable<string> GetTagsComboBoxContent ()
        {
            List<string> tags = new List<string>();
            tags.Add("Any");

            // Every past event gives its tags, so choosing a tag doesn't hide the others
            foreach ( Event e in EventsHandler.EventsList.Where(x => x.IsPast) )
            {
                foreach ( Tag tag in e.Tags )
                {
                    if (!tags.Contains(tag.Text))
                        tags.Add(tag.Text);
                }
            }

            return tags;
        }

        /// <summary>
        /// Raises both names, since a list change can add or remove tags as well as events.
        /// </summary>
        private void EventListUpdated ()
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("VisibleEvents"));
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("TagsComboBoxContent"));
        }
    }
}
