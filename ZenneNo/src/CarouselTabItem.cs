using System.ComponentModel;

namespace ZenneNo
{
    /// <summary>
    /// One marker under the carousel; the current image's marker is highlighted.
    /// </summary>
    public class CarouselTabItem : INotifyPropertyChanged
    {
        private bool m_IsCurrentTab;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsCurrentTab
        {
            get => m_IsCurrentTab;
            set
            {
                m_IsCurrentTab = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsCurrentTab)));
            }
        }
    }
}
