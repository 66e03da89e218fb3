/*
 * Code-behind for a password dialog. The OK button and the Return key both compare the typed
 * password with a string from StringResources. A match records OK and closes the window, while a
 * mismatch clears the box, paints its border red and keeps the dialog open. Cancel records Cancel
 * and closes the window. On load the window centres itself over the application's main window and
 * moves focus forward. Most of the internal static helpers cast their object arguments to a WPF
 * type and do one property access or call, so a wrong type throws InvalidCastException.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
namespace PasswordPrompt {
    public partial class PasswordWindow : Window {
        /// <summary>
        /// Stays MessageBoxResult.None, its default, if the window is closed without OK or Cancel,
        /// for example by the title-bar close button.
        /// </summary>
        private MessageBoxResult dialogResult;
        public PasswordWindow() {
            InitializeComponent();
        }
        public PasswordWindow(string e) {
            InitializeComponent();
            SetMessageText(MessageText,e);
        }
        public MessageBoxResult GetDialogResult() {
            MessageBoxResult e=dialogResult;
            return e;
        }
        private void SetDialogResult(MessageBoxResult e) {
            dialogResult=e;
        }
        private void OnOkClick(object e,RoutedEventArgs o) {
            // string.Compare uses the current culture, and any nonzero result counts as a wrong
            // password.
            if (CompareStrings(GetPassword(PasswordBox),StringResources.ResourceStrings.f2culSPJYK(10330))!=0) {
                SetPassword(PasswordBox,"");
                SetBorderBrush(PasswordBox,new SolidColorBrush(GetRedColor()));
            } else {
                SetDialogResult(MessageBoxResult.OK);
                CloseWindow(this);
            }
        }
        private void OnCancelClick(object e,RoutedEventArgs o) {
            SetDialogResult(MessageBoxResult.Cancel);
            CloseWindow(this);
        }
        private void OnPasswordKeyDown(object e,KeyEventArgs o) {
            // KeyEventArgs derives from RoutedEventArgs, so the key event can be passed to the OK
            // handler unchanged.
            if (GetKey(o)==Key.Return)
                OnOkClick(e,o);
        }
        private void OnLoaded(object e,RoutedEventArgs o) {
            // ActualWidth and ActualHeight are set only after layout, which is why centring
            // happens on Loaded. Application.Current and its MainWindow must not be null here.
            Application v=(Application)GetCurrentApplication();
            Window mainWindow=(Window)GetMainWindow(v);
            // Centres over the main window. Example: main Left 100, ActualWidth 800, dialog
            // ActualWidth 300 gives Left 100 + (800 - 300) / 2 = 350.
            SetLeft(this,GetLeft(mainWindow)+(GetActualWidth(mainWindow)-GetActualWidth(this))/2d);
            SetTop(this,GetTop(mainWindow)+(GetActualHeight(mainWindow)-GetActualHeight(this))/2d);
            // Moves keyboard focus from the window to the next element in tab order.
            MoveFocus2(this,new TraversalRequest(FocusNavigationDirection.Next));
        }
        internal static void SetMessageText(object e,object o) {
            ((TextBlock)e).Text=(string)o;
        }
        internal static void SetWindowTitle(object e,object o) {
            ((Window)e).Title=(string)o;
        }
        internal static object GetPassword(object e) {
            return ((PasswordBox)e).Password;
        }
        internal static int CompareStrings(object e,object o) {
            return string.Compare((string)e,(string)o);
        }
        internal static void CloseWindow(object e) {
            ((Window)e).Close();
        }
        internal static void SetPassword(object e,object o) {
            ((PasswordBox)e).Password=(string)o;
        }
        internal static Color GetRedColor() {
            return Colors.Red;
        }
        internal static void SetBorderBrush(object e,object o) {
            ((Control)e).BorderBrush=(Brush)o;
        }
        internal static Key GetKey(object e) {
            return ((KeyEventArgs)e).Key;
        }
        internal static object GetCurrentApplication() {
            return Application.Current;
        }
        internal static object GetMainWindow(object e) {
            return ((Application)e).MainWindow;
        }
        internal static double GetLeft(object e) {
            return ((Window)e).Left;
        }
        /// <summary>
        /// Width is the requested size and is NaN when not set, unlike ActualWidth, which is the
        /// rendered size.
        /// </summary>
        internal static double GetWidth(object e) {
            return ((FrameworkElement)e).Width;
        }
        internal static double GetActualWidth(object e) {
            return ((FrameworkElement)e).ActualWidth;
        }
        internal static void SetLeft(object e,double o) {
            ((Window)e).Left=o;
        }
        internal static double GetTop(object e) {
            return ((Window)e).Top;
        }
        internal static double GetHeight(object e) {
            return ((FrameworkElement)e).Height;
        }
        internal static double GetActualHeight(object e) {
            return ((FrameworkElement)e).ActualHeight;
        }
        internal static void SetTop(object e,double o) {
            ((Window)e).Top=o;
        }
        internal static bool MoveFocus2(object e,object o) {
            return ((UIElement)e).MoveFocus((TraversalRequest)o);
        }
    }
}
