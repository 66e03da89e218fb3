#pragma warning disable 1591

namespace FileDropProgrammer {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        internal System.Windows.Controls.ComboBox ComPortSelector;
        
        internal System.Windows.Controls.TextBox FileTextBox;
        
        private bool _contentLoaded;
        private string comPort;
        private string pathname;
        private bool factoryInstall;

        /// <summary>
        /// MainWindow Constructor
        /// </summary>
        public MainWindow() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Shows the programmer window as a modal dialog, preset with the given COM port,
        /// update file and factory install option.</summary>
        /// <param name="comPort">COM port to preselect</param>
        /// <param name="pathname">Path of the update file to preselect</param>
        /// <param name="factoryInstall">Perform a factory install</param>
        /// <returns>
        /// A bool value that signifies how a window was closed by the user.
        /// </returns>
        public System.Nullable<bool> ShowProgrammerDialog(string comPort, string pathname, bool factoryInstall) {
            this.ComPort = comPort;
            this.Pathname = pathname;
            this.FactoryInstall = factoryInstall;
            System.Nullable<bool> result = ShowDialog();
            return result;
        }

        /// <summary>
        /// COM port to preselect
        /// </summary>
        private string ComPort {
            get {
                string result = this.comPort;
                return result;
            }
            set {
                this.comPort = value;
            }
        }

        /// <summary>
        /// Update file pathname
        /// </summary>
        private string Pathname {
            get {
                string result = this.pathname;
                return result;
            }
            set {
                this.pathname = value;
            }
        }

        /// <summary>
        /// Factory install
        /// </summary>
        private bool FactoryInstall {
            get {
                bool result = this.factoryInstall;
                return result;
            }
            set {
                this.factoryInstall = value;
            }
        }

        public void OnFileDragOver(object sender, System.Windows.DragEventArgs e) {
            e.Handled = true;
            e.Effects = System.Windows.DragDropEffects.Copy;
        }
        
        private void OnFileDrop(object sender, System.Windows.DragEventArgs e) {
            e.Handled = true;
            
            FirmwareUpdater.FirmwareUpdateViewModel viewModel = this.DataContext as FirmwareUpdater.FirmwareUpdateViewModel;
            
            if (viewModel == null) {
                throw new System.ApplicationException("BUG: Cannot locate ViewModel");
            }
            
            bool isFile = (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop) == true);
            
            if (isFile == true) {
                string[] pathnames = e.Data.GetData(System.Windows.DataFormats.FileDrop, true) as string[];
                
                if (pathnames.Length > 0) {
                    viewModel.UpdateFileName = pathnames[0];
                }
            }
        }
        
        private void OnFileDragLeave(object sender, System.Windows.DragEventArgs e) {
            e.Handled = true;
        }
        
        private void OnComPortKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if ((e.Key == System.Windows.Input.Key.Space) 
                        || (e.Key == System.Windows.Input.Key.Return)) {
                this.ComPortSelector.IsDropDownOpen = true;
            }
        }
        
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
            FirmwareUpdater.FirmwareUpdateViewModel viewModel = this.DataContext as FirmwareUpdater.FirmwareUpdateViewModel;
            
            if (viewModel == null) {
                return;
            }
            
            if (this.ComPort != null) {
                viewModel.ComPortSelection = this.ComPort;
            }
            
            if (this.Pathname != null) {
                viewModel.UpdateFileName = this.Pathname;
            }
            
            viewModel.FactoryInstall = this.FactoryInstall;
        }
        
        private void OnSourceInitialized(object sender, System.EventArgs e) {
            ExtensionMethods.Placement(this, Alpha.Controllers.GarveNia.Properties.Settings.Default.MainWindowPlacement);
        }
        
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e) {
            Alpha.Controllers.GarveNia.Properties.Settings.Default.MainWindowPlacement = ExtensionMethods.Placement(this);
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (!_contentLoaded) {
                _contentLoaded = true;
                System.Uri resourceLocater = new System.Uri("/GarveNia;component/vqzcytkk2c398a5xwd4.xaml", System.UriKind.Relative);
                
                System.Windows.Application.LoadComponent(this, resourceLocater);
            }
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            ((MainWindow)(target)).Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
            ((MainWindow)(target)).SourceInitialized += new System.EventHandler(this.OnSourceInitialized);
            ((MainWindow)(target)).Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
            return;
            case 2:
            this.ComPortSelector = ((System.Windows.Controls.ComboBox)(target));
            this.ComPortSelector.KeyDown += new System.Windows.Input.KeyEventHandler(this.OnComPortKeyDown);
            return;
            case 3:
            this.FileTextBox = ((System.Windows.Controls.TextBox)(target));
            this.FileTextBox.PreviewDragEnter += new System.Windows.DragEventHandler(this.OnFileDragOver);
            this.FileTextBox.PreviewDragOver += new System.Windows.DragEventHandler(this.OnFileDragOver);
            this.FileTextBox.PreviewDragLeave += new System.Windows.DragEventHandler(this.OnFileDragLeave);
            this.FileTextBox.Drop += new System.Windows.DragEventHandler(this.OnFileDrop);
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
