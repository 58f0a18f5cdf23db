using System.ComponentModel;
using System.Windows.Controls;

namespace ZenneNo
{
    /// <summary>
    /// One message of a MessageBoxContainer. Its text follows Description, which callers may
    /// change while it is shown.
    /// </summary>
    public partial class MessageBox : UserControl, INotifyPropertyChanged
    {
        public enum MessageTypeEnum
        {
            ERROR,
            INFORMATION,
            WARNING
        }

        /// <summary>
        /// IN_PAGE messages stand for a whole page; IN_LINE ones sit beside the control they are
        /// about.
        /// </summary>
        public enum MessageScopeEnum
        {
            IN_PAGE,
            IN_LINE
        }

        private string m_Description;

        public event PropertyChangedEventHandler PropertyChanged;

        public MessageBox()
        {
            InitializeComponent();
        }

        public MessageTypeEnum MessageType { get; set; }

        public MessageScopeEnum MessageScope { get; set; }

        public string Description
        {
            get => m_Description;
            set
            {
                m_Description = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Description)));
            }
        }
    }
}
