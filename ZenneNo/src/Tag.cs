using System.Runtime.Serialization;
using System.Windows.Input;

namespace ZenneNo
{
    /// <summary>
    /// A word that labels an event. Its remove button asks EventsHandler to remove it.
    /// </summary>
    public class Tag
    {
        public string Text { get; set; }

        [IgnoreDataMember]
        public ICommand RemoveCommand { get; set; }

        public Tag()
        {
            RemoveCommand = new DelegateCommand(Remove);
        }

        public Tag(string text)
            : this()
        {
            Text = text;
        }

        private void Remove(object param)
        {
            EventsHandler.RemoveTag(this);
        }
    }
}
