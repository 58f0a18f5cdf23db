/*
 * Shows a modal confirmation window and reports whether the user accepted. ShowModal creates the
 * dialog, sets its heading, description and accept-button text, and makes the application's main
 * window its owner. It then blocks in ShowDialog until a button handler sets DialogResult and
 * closes the window. Each text property raises PropertyChanged when set, so anything bound to it
 * sees the new value.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace ZenneNo
{
    public partial class ConfirmationDialog : Window, INotifyPropertyChanged
    {
        private string m_Heading;
        private string m_Description;
        private string m_AcceptText;

        #region Properties
        /// <summary>
        /// Setters are private, so only code in this class, such as ShowModal's object initializer,
        /// can change the texts.
        /// </summary>
        public string Heading { get => m_Heading; private set
            {
                m_Heading = value;
                OnPropertyChanged(nameof(Heading));
            }
        }
        public string Description 
        { 
            get => m_Description; 
            private set
            {
                m_Description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
        public string AcceptText { get => m_AcceptText; 
            private set
            {
                m_AcceptText = value;
                OnPropertyChanged(nameof(AcceptText));
            }
        }
        #endregion

        public ConfirmationDialog()
        {
            InitializeComponent();
        }

        public static Boolean ShowModal(String heading, String description, String accept)
        {
            ConfirmationDialog dialog = new ConfirmationDialog()
            {
                Heading = heading,
                Description = description,
                AcceptText = accept,
                Owner = Application.Current.MainWindow
            };
            // ShowDialog returns only after the window closes; GetValueOrDefault turns a null
            // result into false.
            Boolean? result = dialog.ShowDialog();
            return result.GetValueOrDefault();
        }
         
        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult becomes ShowDialog's return value, so accepting makes ShowModal return
            // true.
            DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With the default null name, WPF bindings treat every property as changed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
