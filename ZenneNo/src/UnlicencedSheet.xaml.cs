using System.Windows.Controls;

namespace ZenneNo
{
    /// <summary>
    /// Shown by MainPage in place of every sheet while the account has no active licence.
    /// </summary>
    public partial class UnlicencedSheet : UserControl
    {
        public UnlicencedSheet()
        {
            InitializeComponent();
        }
    }
}
