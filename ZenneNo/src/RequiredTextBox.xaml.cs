/*
 * A TextBox subclass that adds a bindable IsFilledOut boolean dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using SyviZa;

namespace ZenneNo
{
    /// <summary>
    /// Interaction logic for RequiredTextBox.xaml
    /// </summary>
    public partial class RequiredTextBox : TextBox
    {
        /// <summary>
        /// Registered without metadata, so it defaults to false and is separate from the
        /// m_IsFilledOut field below.
        /// </summary>
        public static readonly DependencyProperty IsFilledOutProperty =
            DependencyProperty.Register("IsFilledOut", typeof(bool), typeof(RequiredTextBox));
        public bool IsFilledOut { 
            get => (bool)GetValue(IsFilledOutProperty); 
            set => SetValue(IsFilledOutProperty, value); 
        }
        private bool m_IsFilledOut = true;

        public RequiredTextBox()
        {
            InitializeComponent();
        }
    }
}
