/*
 * Holds a list of inline message boxes in a dependency property so the view can bind to it. Adding
 * and removing never change the current list in place: each copies it, edits the copy and assigns
 * it back. The property therefore sees a new reference and raises its change notification.
 * Clearing follows the same rule by assigning a fresh empty list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenneNo
{
    public partial class MessageBoxContainer : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Registered under the name MessageBoxesList, matching the wrapper property below.
        /// </summary>
        public static readonly DependencyProperty TabItemsProperty = DependencyProperty.Register(
            "MessageBoxesList", typeof(List<MessageBox>), typeof(MessageBoxContainer),
            new PropertyMetadata(OnTabItemsChanged));

        public List<MessageBox> MessageBoxesList
        {
            get => (List<MessageBox>)GetValue(TabItemsProperty);
            set => SetValue(TabItemsProperty, value);
        }

        public event PropertyChangedEventHandler PropertyChanged = delegate {};

        #region Constructors

        public MessageBoxContainer()
        {
            InitializeComponent();

            // Each container gets its own list here, because a reference-type default set in the
            // property metadata would be shared by all instances.
            MessageBoxesList = new List<MessageBox>();
        }
        #endregion

        #region Public Methods

        public void AddMessage(MessageBox.MessageTypeEnum type, MessageBox.MessageScopeEnum scope, string description)
        {
            List<MessageBox> tempMessagesList = new List<MessageBox>(MessageBoxesList);

            MessageBox newMessageBox = new MessageBox();
            newMessageBox.MessageType = type;
            newMessageBox.MessageScope = scope;
            newMessageBox.Description = description;

            tempMessagesList.Add(newMessageBox);

            MessageBoxesList = tempMessagesList;
        }

        public void RemoveMessage(string description)
        {
            // Only the first box with an equal description is removed. With no match, the list is
            // left as it is and no change is raised.
            MessageBox messageToRemove = MessageBoxesList.FirstOrDefault(x => x.Description == description);

            if (messageToRemove == null)
                return;

            List<MessageBox> tempMessagesList = new List<MessageBox>(MessageBoxesList);
            tempMessagesList.Remove(messageToRemove);

            MessageBoxesList = tempMessagesList;
        }

        public void ClearMessages()
        {
            // Returning early on an empty list avoids replacing it and raising a change for
            // nothing.
            if (MessageBoxesList.Count == 0)
                return;

            MessageBoxesList.Clear();
            MessageBoxesList = new List<MessageBox>();
        }

        public bool HasMessages() => MessageBoxesList.Count > 0;
        #endregion

        #region Private Methods
        private static void OnTabItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion
    }
}
