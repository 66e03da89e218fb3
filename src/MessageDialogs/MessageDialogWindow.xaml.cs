/*
 * A message box made as a window. The caller sets Caption, the text and the buttons, shows the
 * window, and afterwards reads GetDialogResult. Each button handler stores its own result and then
 * closes the window, so the result is set before the close.
 */
using System.Windows;
namespace MessageDialogs {
    public partial class MessageDialogWindow : Window {
        /// <summary>
        /// Stays None if the window is closed without one of its buttons, for example through the
        /// title bar.
        /// </summary>
        private MessageBoxResult dialogResult;
        public MessageDialogWindow() {
            InitializeComponent();
        }
        public string Caption {
            get { return Title; }
            set { Title=value; }
        }
        public void SetMessage(string e) {
            MessageText.Text=e;
        }
        /// <summary>
        /// Shows the buttons of the choice; without a call only OK shows.
        /// </summary>
        public void SetButtons(MessageBoxButton e) {
            // For example, YesNo hides OK and Cancel and shows Yes and No. YesNoCancel shows Yes,
            // No and Cancel.
            OkButton.Visibility=GetVisibility(e==MessageBoxButton.OK||e==MessageBoxButton.OKCancel);
            YesButton.Visibility=GetVisibility(e==MessageBoxButton.YesNo||e==MessageBoxButton.YesNoCancel);
            // No always appears together with Yes, because both belong to the same choices.
            NoButton.Visibility=YesButton.Visibility;
            CancelButton.Visibility=GetVisibility(e==MessageBoxButton.OKCancel||e==MessageBoxButton.YesNoCancel);
        }
        public MessageBoxResult GetDialogResult() {
            // This is meant to be read after the window has closed. Until a button is clicked it
            // holds the default, None.
            MessageBoxResult e=dialogResult;
            return e;
        }
        private void CloseWith(MessageBoxResult e) {
            dialogResult=e;
            Close();
        }
        private void OnOkClick(object e,RoutedEventArgs o) {
            CloseWith(MessageBoxResult.OK);
        }
        private void OnYesClick(object e,RoutedEventArgs o) {
            CloseWith(MessageBoxResult.Yes);
        }
        private void OnNoClick(object e,RoutedEventArgs o) {
            CloseWith(MessageBoxResult.No);
        }
        private void OnCancelClick(object e,RoutedEventArgs o) {
            CloseWith(MessageBoxResult.Cancel);
        }
        internal static Visibility GetVisibility(bool e) {
            return e?Visibility.Visible:Visibility.Collapsed;
        }
    }
}
