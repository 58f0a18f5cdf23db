/*
 * Shows the upcoming events (those not past) as a filtered, sorted list whose bindings read
 * VisibleEvents and TagsComboBoxContent. Page changes from PagesManager show or hide the sheet.
 * Opening it clears messages, checks the user may see events, resets the filters, checks the
 * access token and asks EventsHandler to fetch the list online. Every change reported by
 * EventsHandler, each filter toggle and the end of project loading lead to EventListUpdated, which
 * raises PropertyChanged so the bindings re-run the query. Errors and the loading notice go
 * through DisplayMessage, which hides the list until RemoveMessage finds no message left.
 */
using SyviZa.Events.Data;
using ZenneNo.Localisation;
using ZenneNo.Shared;
using ZenneNo.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ZenneNo
{
    /// <summary>
    /// Interaction logic for EventsSheet.xaml
    /// </summary>
    
    public partial class EventsSheet : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Access filter read by SortedEvents; All has no case there, so it lets every event
        /// through.
        /// </summary>
        enum AccessFilter
        {
            All,
            Private,
            Public,
            Invites
        }


        /// <summary>
        /// Recomputed on each read, so the list only refreshes when PropertyChanged names this
        /// property.
        /// </summary>
        public IEnumerable<Event> VisibleEvents => SortedEvents();
        /// <summary>
        /// Rebuilt on each read in the same way as VisibleEvents.
        /// </summary>
        public IEnumerable<string> TagsComboBoxContent => GetTagsComboBoxContent();


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        
        /// <summary>
        /// Starts as All, the enum's first member, and only the toggle handlers change it.
        /// </summary>
        private AccessFilter m_AccessFilter;


        public EventsSheet ()
        {
            InitializeComponent();

            InvitesToggle.Visibility = Visibility.Collapsed; // HIDDEN CURRENTLY

            // Subscribe to the global page change event
            PagesManager.Instance.OnChangePage += OnPageOpened;
            // Every EventsHandler notification ends in EventListUpdated, so any change to the
            // shared list re-queries both bindings.
            EventsHandler.OnEventsListFetched += OnEventsListFetched;
            EventsHandler.OnEventAdded += OnEventAdded;
            EventsHandler.OnEventRemoved += OnEventRemoved;
            EventsHandler.OnEventUpdated += OnEventUpdated;
            EventsHandler.OnEventSyncRequested += OnEventSyncRequested;
            // Shows or clears the loading notice as projects start and finish loading.
            Data.Instance.ProjectsLoading += OnProjectsLoading;

            // The command switches to the event editor page, which hides this sheet through
            // OnPageOpened.
            CreateNewEventCommand = new DelegateCommand(OnCreateEvent, null);
            CreateEventButton.Command = CreateNewEventCommand;

            // These sources outlive the sheet and hold it, so it leaves them when its window closes
            Loaded += ( sender, e ) => Window.GetWindow(this).Closed += OnWindowClosed;
        }

        /// <summary>
        /// Must remove exactly the handlers added in the constructor. A subscription added there
        /// without a matching removal here keeps the sheet alive and responding after its window
        /// closes.
        /// </summary>
        private void OnWindowClosed ( object sender, EventArgs e )
        {
            PagesManager.Instance.OnChangePage -= OnPageOpened;
            EventsHandler.OnEventsListFetched -= OnEventsListFetched;
            EventsHandler.OnEventAdded -= OnEventAdded;
            EventsHandler.OnEventRemoved -= OnEventRemoved;
            EventsHandler.OnEventUpdated -= OnEventUpdated;
            EventsHandler.OnEventSyncRequested -= OnEventSyncRequested;
            Data.Instance.ProjectsLoading -= OnProjectsLoading;
        }


        public System.Windows.Input.ICommand            CreateNewEventCommand           { get; set; }
        

        /// <summary>
        /// Opening Events shows the sheet. Opening the editor or past events, or leaving Events for
        /// any other page, hides it. Example: with closed as Events and opened as a settings page,
        /// the first two tests fail and the third hides the sheet. The task from OnOpenAsync isn't
        /// awaited, so this handler returns before the fetch ends.
        /// </summary>
        private void OnPageOpened ( PageType opened, PageType closed )
        {
            // Did we open ?
            if ( opened == PageType.Events )
                OnOpenAsync();

            // Did we close ?
            else if ( opened == PageType.EventEdit || opened == PageType.PastEvents ) // The event is a fake page, acts like its hosted
                OnClose();

            else if ( closed == PageType.Events )
                OnClose();
        }

        private async Task OnOpenAsync ()
        {
            // Drops messages from the last visit so an old error doesn't keep the list hidden.
            MessageBoxes.ClearMessages();

            // Without access, CanAccessEvents has already posted the error, and the sheet is
            // neither shown nor fetched.
            if ( !CanAccessEvents() )
                return;

            // Replays the current loading state, since loading may have begun before the page
            // opened and its event would otherwise go unseen here.
            OnProjectsLoading(Data.Instance.IsProjectsLoading);
            AllToggle.IsChecked = true;
            PublicToggle.IsChecked = false;
            PrivateToggle.IsChecked = false;
            InvitesToggle.IsChecked = false;
            // Called directly with null arguments, which it doesn't read, so the filter field and
            // the tag choice reset along with the toggles.
            AllEvents_OnClick(null, null);


            Visibility = Visibility.Visible;

            if (!await Auth0Handler.Instance.CheckAccessTokenExpiry() ) // Token has expired : Leave the page, see redirect and logout inside
                return;


            // On failure the returned message is shown in the page, which hides the list.
            GetEventsResponse response = await EventsHandler.GetEventsListFromOnlineAsync(); // Get Event list
            if ( !response.Success )
                DisplayMessage(MessageBox.MessageTypeEnum.ERROR, MessageBox.MessageScopeEnum.IN_PAGE, response.Message);
        }

        private void OnClose ()
        {
            Visibility = Visibility.Collapsed;
        }


        

        /// <summary>
        /// Index 0 is the "Any" entry added by GetTagsComboBoxContent, so a new access filter
        /// starts with no tag filter.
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
        /// The event argument is unused; any add, removal or update triggers a full refresh.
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

        private void OnEventSyncRequested ()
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
        /// Shows the sheet only when the toggle is checked. A null sheet is ignored, and a toggle
        /// whose IsChecked is null would make .Value throw.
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
            // Sorting can't change the set of tags, so only the event list is re-read.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("VisibleEvents"));
        }
        
        // TAGS BY COMBOBOX CHANGED
        private void Tags_OptionChanged ( object sender, SelectionChangedEventArgs e )
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("VisibleEvents"));
        }



        /// <summary>
        /// The query is deferred: filters and ordering are composed here and run when the binding
        /// enumerates, reading the comboboxes' values at that moment. Example: sort index 2 with
        /// the Public toggle gives the public upcoming events from Z to A by title.
        /// </summary>
        public IEnumerable<Event> SortedEvents ()
        {
            // Only events not yet past belong here. Index 0 of the tags box means no tag filter,
            // and a chosen tag must equal a tag's Text exactly.
            IEnumerable<Event> events = EventsHandler.EventsList.Where(x => !x.IsPast);

            // Applies filters conditions - Tag
            if (TagsCombobox.SelectedIndex > 0)
                events = events.Where(x => x.Tags.Any(t => t.Text == TagsCombobox.SelectedValue as string));

            // Applies filters conditions - Access
            switch ( m_AccessFilter )
            {
                case AccessFilter.Public:
                    events = events.Where(x => x.IsPublic);
                    break;
                case AccessFilter.Private:
                    // Private means any event not marked public.
                    events = events.Where(x => x.IsPublic == false);
                    break;
                case AccessFilter.Invites:
                    // Reachable only through InvitesEvents_OnClick, since the Invites toggle is
                    // collapsed in the constructor.
                    events = events.Where(x => x.InvitationPending);
                    break;
            }


            // Apply sorting
            switch ( SortByCombobox.SelectedIndex )
            {
                // Index 0 and any other index, including -1 with nothing selected, sort by start
                // date ascending. Indexes 1 and 2 sort by title up and down, 3 puts the newest
                // creations first and 4 the oldest first.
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
        /// Starts with "Any" so it sits at index 0, then adds each tag text once in first-seen
        /// order. Example: tags [a, b] and [b, c] give Any, a, b, c.
        /// </summary>
        public IEnumerable<string> GetTagsComboBoxContent ()
        {
            List<string> tags = new List<string>();
            tags.Add("Any");

            // Every upcoming event gives its tags, so choosing a tag doesn't hide the others
            foreach ( Event e in EventsHandler.EventsList.Where(x => !x.IsPast) )
            {
                foreach ( Tag tag in e.Tags )
                {
                    if (!tags.Contains(tag.Text))
                        tags.Add(tag.Text);
                }
            }

            return tags;
        }




        private void OnProjectsLoading ( bool loading) 
        {
            // The same translated text is the key used later to remove the notice, so both
            // branches must use it.
            string message = LocalisationManager.Instance.Translate("Launcher_Loading");

            if (loading)
                DisplayMessage(MessageBox.MessageTypeEnum.INFORMATION, MessageBox.MessageScopeEnum.IN_PAGE, message);

            else 
            {
                RemoveMessage(message); 
                // Refreshes the list once loading ends, since the list was hidden behind the
                // notice.
                EventListUpdated();
            }
        }

        /// <summary>
        /// The command parameter is unused.
        /// </summary>
        private void OnCreateEvent (object obj)
        {
            PagesManager.Instance.ChangePage(PageType.EventEdit);
        }

        /// <summary>
        /// Both properties are raised because adding or removing events can change the available
        /// tags as well as the list.
        /// </summary>
        private void EventListUpdated ()
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("VisibleEvents"));
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("TagsComboBoxContent"));
        }

        /// <summary>
        /// Any message hides the event list and shows the message area instead.
        /// </summary>
        private void DisplayMessage ( MessageBox.MessageTypeEnum type, MessageBox.MessageScopeEnum scope, string message )
        {
            EventsList.Visibility   = Visibility.Collapsed;
            ErrorMessage.Visibility = Visibility.Visible;
            MessageBoxes.AddMessage(type, scope, message);
        }

        private void RemoveMessage ( string message )
        {
            MessageBoxes.RemoveMessage(message);

            // The list returns only when no other message, such as an earlier error, is left.
            if ( MessageBoxes.HasMessages() )
                return;

            EventsList.Visibility   = Visibility.Visible;
            ErrorMessage.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only users for whom LessonCreatorV1orGreator is true may see events. Others get a
        /// translated error in the page.
        /// </summary>
        private bool CanAccessEvents ()
        {
            if ( Data.Instance.LessonCreatorV1orGreator )
                return true;

            DisplayMessage(MessageBox.MessageTypeEnum.ERROR, MessageBox.MessageScopeEnum.IN_PAGE, LocalisationManager.Instance.Translate("Launcher_Events_LessonCreatorRequired"));
            return false;
        }
    }
}
