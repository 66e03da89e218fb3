using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Text;
using Alpha.Controllers.GarveNia.Properties;
using AssemblyInfo;
using BackgroundLoading;
using Commanding;
using DeviceDetection;
using Devices;
using Dialogs;
using Belsafen.Serial;
using Notifications;
using Notifications2;
using Observables;
using PageExport;
using StringResources;

namespace FirmwareUpdater
{
    /// <summary>
    /// View model for the firmware update window.
    /// </summary>
    public partial class FirmwareUpdateViewModel : ObservableBase
    {
        #region Commands
        ICommand readUnitVersionCommand;
        /// <summary>
        /// Command for reading the version of the connected unit.
        /// </summary>
        public ICommand ReadUnitVersionCommand
        {
            get { return this.readUnitVersionCommand; }
            private set { this.readUnitVersionCommand = value; }
        }

        ICommand readFileVersionCommand;
        /// <summary>
        /// Command for reading the version of the update file.
        /// </summary>
        public ICommand ReadFileVersionCommand
        {
            get { return this.readFileVersionCommand; }
            private set { this.readFileVersionCommand = value; }
        } 

        ICommand openUpdateFileCommand;
        /// <summary>
        /// Command for fetching the latest update file.
        /// </summary>
        public ICommand OpenUpdateFileCommand
        {
            get { return this.openUpdateFileCommand; }
            private set { this.openUpdateFileCommand = value; }
        }

        ICommand applyUpdateCommand;
        /// <summary>
        /// Command for sending the update to the connected unit.
        /// </summary>
        public ICommand ApplyUpdateCommand
        {
            get { return this.applyUpdateCommand; }
            private set { this.applyUpdateCommand = value; }
        }

        ICommand pendingCommand;

        public ICommand GetPendingCommand()
        {
            return this.pendingCommand;
        }

        void SetPendingCommand(ICommand command)
        {
            this.pendingCommand = command;
        }

        /// <summary>
        /// Command for cancelling the running update.
        /// </summary>
        public ICommand CancelUpdateCommand
        {
            get { return this.GetPendingCommand(); }
        }

        ICommand menuExitCommand;
        /// <summary>
        /// Command for exiting the program.
        /// </summary>
        public ICommand MenuExitCommand
        {
            get { return this.menuExitCommand; }
            private set { this.menuExitCommand = value; }
        }

        ICommand menuAboutCommand;
        /// <summary>
        /// Command for displaying the about message box.
        /// </summary>
        public ICommand MenuAboutCommand
        {
            get { return this.menuAboutCommand; }
            private set { this.menuAboutCommand = value; }
        }

        ICommand menuRefreshSerialPortsCommand;
        /// <summary>
        /// Command for refreshing the serial ports.
        /// </summary>
        public ICommand MenuRefreshSerialPortsCommand
        {
            get { return this.menuRefreshSerialPortsCommand; }
            private set { this.menuRefreshSerialPortsCommand = value; }
        }

        ICommand menuDisplaySerialPortsCommand;
        /// <summary>
        /// Command for displaying the serial ports.
        /// </summary>
        public ICommand MenuDisplaySerialPortsCommand
        {
            get { return this.menuDisplaySerialPortsCommand; }
            private set { this.menuDisplaySerialPortsCommand = value; }
        }


        ICommand menuFactoryInstallCommand;
        /// <summary>
        /// Command for setting the factory install.
        /// </summary>
        public ICommand MenuFactoryInstallCommand
        {
            get { return this.menuFactoryInstallCommand; }
            private set { this.menuFactoryInstallCommand = value; }
        } 

        /// <summary>
        /// Notifies the bound controls that the command states may have changed.
        /// </summary>
        public void RaiseCommandsCanExecuteChanged()
        {
            (this.OpenUpdateFileCommand as RelayCommand).RaiseCanExecuteChanged();
            (this.ApplyUpdateCommand as RelayCommand).RaiseCanExecuteChanged();
            (this.GetPendingCommand() as RelayCommand).RaiseCanExecuteChanged();
            (this.ReadFileVersionCommand as RelayCommand).RaiseCanExecuteChanged();
            (this.ReadUnitVersionCommand as RelayCommand).RaiseCanExecuteChanged();
        }

        #region MenuExitCommand
        /// <summary>
        /// Call this from the MenuExit.
        /// </summary>
        void MenuExitCommandExecute()
        {
            Application.Current.Shutdown();
        }
        #endregion //MenuExitCommand

        #region MenuAboutCommand
        /// <summary>
        /// Call this from the MenuAbout.
        /// </summary>
        void MenuAboutCommandExecute()
        {
            DialogHelpers.ShowCaptionedMessage(AssemblyMetadata.BuildSummary(), ResourceStrings.GetString(7342));
        } 
        #endregion //MenuAboutCommand

        #region MenuRefreshSerialPortsExecute
        /// <summary>
        /// Call this from the MenuRefreshSerialPorts.
        /// </summary>
        void MenuRefreshSerialPortsExecute()
        {
            this.LoadSerialPorts();
        }
        #endregion // MenuRefreshSerialPortsExecute

	    #region Menu Display Serial Ports Execute  
        /// <summary>
        /// Call this from MenuDisplaySerialPortsCommand.
        /// </summary>
        void MenuDisplaySerialPortsExecute()
        {
            string ports = null;

            try
            {
                SortedDictionary<string, string> portDictionary = GarveNia2.FindPortDescriptions();
                // Descriptions are used only when the dictionary is non-null and non-empty;
                // otherwise the bare name list is tried.
                if ((null != portDictionary) && (0 != portDictionary.Count))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(ResourceStrings.GetString(7848));

                    foreach (KeyValuePair<string, string> dic in portDictionary)
                    {
                        // A port with no description is listed by its name alone instead of an
                        // empty formatted pair.
                        if (!string.IsNullOrEmpty(dic.Value))
                            sb.AppendLine(string.Format(ResourceStrings.GetString(7880), dic.Key, dic.Value));
                        else
                            sb.AppendLine(dic.Key);
                    }

                    ports = sb.ToString();
                }
                else
                {
                    // Array.Sort runs before the null check below, so a null result from
                    // ListPortNames would throw here and land in the catch.
                    string[] portNames = GarveNia2.ListPortNames();
                    Array.Sort(portNames);

                    // When neither source yields any port, ports stays null and the dialog is
                    // still shown with that value.
                    if (null != portNames && 0 != portNames.Length)
                        ports = ResourceStrings.GetString(7908) + string.Join(ResourceStrings.GetString(7942), portNames);
                }

                DialogHelpers.ShowCaptionedMessageWithOwner(Application.Current.MainWindow, ports, ResourceStrings.GetString(7948));
            }
            catch (Exception ex)
            {
                string msg = ResourceStrings.GetString(7976) + ex.Message;
                DialogHelpers.ShowMessageWithButtonsAndIcon(Application.Current.MainWindow, msg, ResourceStrings.GetString(8066), 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Reloading after the dialog keeps ComPortNames in step with what the report just
            // found.
            this.LoadSerialPorts();
        } 
        #endregion  // Menu Display Serial Ports Execute

        #region MenuFactoryInstall
        /// <summary>
        /// Toggles factory-install mode. Each direction changes the flag only after the user
        /// confirms with OK; any other answer leaves the mode as it was.
        /// </summary>
        private void MenuFactoryInstallExecute()
        {
            if (!this.FactoryInstall)
            {
                MessageBoxResult msgResult = DialogHelpers.ShowMessage(ResourceStrings.GetString(7484));

                if (msgResult == MessageBoxResult.OK)
                {
                    this.FactoryInstall = true;
                }
            }
            else
            {
                // Switching the mode off asks with OK and Cancel, so Cancel keeps factory install
                // on.
                MessageBoxResult msgResult = DialogHelpers.ShowMessageWithIcon(ResourceStrings.GetString(7356), ResourceStrings.GetString(7458), MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);

                if (msgResult == MessageBoxResult.OK)
                {
                    this.FactoryInstall = false;
                }
            }
        }
        #endregion MenuFactoryInstall

        #endregion //Commands


        #region Properties

        #region UpdateInfo
        string updateInfo;
        /// <summary>
        /// A user friendly string representing the update file version.
        /// </summary>
        public string UpdateInfo
        {
            get { return this.updateInfo; }
            set
            {
                this.updateInfo = value;
                this.RaisePropertyChanged(nameof(UpdateInfo));
            }
        } 
        #endregion //UpdateInfo

        #region UpdateFileName
        string updateFileName;
        /// <summary>
        /// The filename locating an Update package to send to the GarveNia.
        /// </summary>
        public string UpdateFileName
        {
            get { return this.updateFileName; }
            set
            {
                this.updateFileName = value;
                this.updateFileSelected = !string.IsNullOrEmpty(value);
                this.RaisePropertyChanged(nameof(UpdateFileName));
                this.RaisePropertyChanged(nameof(UpdateFileSelected));
                this.RaiseCommandsCanExecuteChanged();
            }
        } 
        #endregion //UpdateFileName

        #region ComPortNames
        ObservableCollection<string> comPortNames;
        /// <summary>
        /// A set of strings, one for each comport on the system
        /// </summary>
        public ObservableCollection<string> ComPortNames
        {
            get
            {
                // The port list loads lazily on first read, so binding to this property fills it
                // without an explicit call.
                if (this.comPortNames == null)
                {
                    this.LoadSerialPorts();
                }

                return this.comPortNames;
            }
        }
        #endregion ComPortNames

        #region ComPortSelection
        /// <summary>
        /// The currently selected comm port.
        /// </summary>
        public string ComPortSelection
        {
            get { return this.comPortSelection; }
            set
            {
                // Empty values and names not in the current port list are ignored, so the
                // selection and the saved setting never hold an unknown port. Reading ComPortNames
                // here can trigger the lazy load.
                if (!string.IsNullOrEmpty(value) && ComPortNames.Contains(value))
                {
                    this.comPortSelection = value;
                    this.comPortIsSelected = true;
                    this.RaisePropertyChanged(nameof(ComPortSelection));
                    this.RaisePropertyChanged(nameof(ComPortSelected));
                    this.RaiseCommandsCanExecuteChanged();
                    // Every accepted selection is saved at once, so it survives a restart and
                    // RestoreComPortSelection can pick it up.
                    Settings.Default.ComPort = value;
                    Settings.Default.Save();
                }
            }
        }
        #endregion ComPortSelection

        #region ComPortSelected
        /// <summary>
        /// Has correct port been selected
        /// </summary>
        public bool ComPortSelected
        {
            get { return this.comPortIsSelected; }
        }
        #endregion //ComPortSelected

        #region ConnectionInfo
        /// <summary>
        /// User friendly string indicating connection status.
        /// </summary>
        public string ConnectionInfo
        {
            get { return this.connectionInfo; }
        }
        #endregion //ConnectionInfo

        #region UnitInfo
        /// <summary>
        /// User friendly string indicating the version of the connected unit.
        /// </summary>
        public string UnitInfo
        {
            get { return this.unitInfo; }
            private set
            {
                this.unitInfo = value;
                this.RaisePropertyChanged(nameof(UnitInfo));
            }
        }
        #endregion //UnitInfo



        #region UpdateProgress
        int updateProgress;
        /// <summary>
        /// Integer representation of completion progress.
        /// </summary>
        public int UpdateProgress
        {
            get { return this.updateProgress; }
            private set
            {
                this.updateProgress = value;
                this.RaisePropertyChanged(nameof(UpdateProgress));
                this.RaisePropertyChanged(nameof(ShowProgressMarquee));
            }
        }
        #endregion //UpdateProgress

        #region ShowProgressMarquee
        /// <summary>
        /// True while an update runs without reported progress yet.
        /// </summary>
        public bool ShowProgressMarquee
        {
            // The marquee shows only while an update runs and before any progress arrives; the
            // first nonzero percentage hides it.
            get { return this.ApplyingUpdate && this.UpdateProgress == 0; }
        }
        #endregion //ShowProgressMarquee

        #region ApplyUpdateButtonText
        public string ApplyUpdateButtonText
        {
            get
            {
                string message;

                if (this.FactoryInstall)
                {
                    message = ResourceStrings.GetString(6434);
                }
                else
                {
                    message = ResourceStrings.GetString(6504);
                }

                return message;
            }
        }
        #endregion //ApplyUpdateButtonText


        #region ProgressMessages
        /// <summary>
        /// Simple string connecting all progress statuses.
        /// </summary>
        public string ProgressMessages
        {
            // The log is rebuilt from the whole status list on every read, so its cost grows with
            // the number of messages.
            get { return string.Join(ResourceStrings.GetString(6262), this.progressStatuses); }
        } 
        #endregion // ProgressMessages

        #region ApplyingUpdate
        bool applyingUpdate;
        /// <summary>
        /// Exposes whether or not the Apply Update command is operating.
        /// </summary>
        public bool ApplyingUpdate
        {
            get { return this.applyingUpdate; }
            private set
            {
                this.applyingUpdate = value;
                this.RaisePropertyChanged(nameof(ApplyingUpdate));
                this.RaisePropertyChanged(nameof(ShowProgressMarquee));
                this.RaiseCommandsCanExecuteChanged();
            }
        } 
        #endregion //ApplyingUpdate

        #region UpdateFileSelected
        bool updateFileSelected;

        /// <summary>
        /// Describes whether or not an update file is available.
        /// </summary>
        public bool UpdateFileSelected
        {
            get { return this.updateFileSelected; }
        } 
        #endregion //UpdateFileSelected

        #region FactoryInstall
        bool factoryInstall;
        /// <summary>
        /// Describes whether or not the software is proactively writing name and location data to the device
        /// </summary>
        public bool FactoryInstall
        {
            get { return this.factoryInstall; }
            set
            {
                this.factoryInstall = value;
                this.RaisePropertyChanged(nameof(FactoryInstall));
                this.RaisePropertyChanged(nameof(ApplyUpdateButtonText));
            }
        }
        #endregion //FactoryInstall

        #endregion //Properties


        #region Data

        string unitInfo;
        string comPortSelection;
        string connectionInfo;
        bool initialized;

        List<string> progressStatuses;
        BackgroundLoader loader;
        bool comPortIsSelected = false;

        #endregion // Data


        #region Methods

        /// <summary>
        /// Selects the stored comm port when it is still present on the system.
        /// </summary>
        void RestoreComPortSelection()
        {
            string comPort = Settings.Default.ComPort;

            // The stored port is restored only if the system still lists it; otherwise the
            // selection is left untouched. ComPortSelection repeats the check against
            // ComPortNames.
            if (!string.IsNullOrEmpty(comPort) && GarveNia2.ListPortNames().Contains(comPort))
            {
                this.ComPortSelection = comPort;
            }
        }

        /// <summary>
        /// Creates the background loader and hooks up its events.
        /// </summary>
        void InitializeLoader()
        {
            this.loader = new BackgroundLoader();
            this.loader.ProgressUpdated += new ProgressChangedEventHandler(this.ProgressChangedHandler);
            this.loader.LoadCompleted += new RunWorkerCompletedEventHandler(this.RunWorkerCompletedHandler);
            this.loader.StatusChanged += new StatusChangedHandler(this.LoaderStatusChanged);
        }

        /// <summary>
        /// Call this from the ApplyUpdate command.
        /// </summary>
        void ApplyUpdateCommandExecute()
        {
            // The busy flag is set first so the Can... checks turn off the other commands while
            // the file loads and the loader starts.
            this.ApplyingUpdate = true;
            this.UpdateProgress = 0;
            // Each run starts with an empty log, so the messages shown belong to this update only.
            this.ClearProgressStatuses();
            this.AddProgressStatus(string.Format(ResourceStrings.GetString(6268),
                Path.GetFileName(this.UpdateFileName), this.ComPortSelection, DateTime.Now));

            try
            {
                // The file is reloaded from disk at apply time, so a file changed after its
                // version was read is the one that gets sent.
                FlashImage firmwareFile = PageExporter.LoadImage(this.UpdateFileName);

                // LoadAsync only starts the work; the busy flag stays set until
                // RunWorkerCompletedHandler clears it.
                this.loader.LoadAsync(this.ComPortSelection, firmwareFile, this.FactoryInstall);
            }
            catch (ApplicationException appException)
            {
                this.AddProgressStatus(appException.Message);
                this.ApplyingUpdate = false;
                this.UpdateProgress = 0;
            }
            catch (Exception exception)
            {
                this.AddProgressStatus(string.Format(ResourceStrings.GetString(6382), exception.Message));
                this.ApplyingUpdate = false;
                this.UpdateProgress = 0;
            }
        }

        /// <summary>
        /// Cancels a running update.
        /// </summary>
        void CancelUpdateCommandExecute()
        {
            this.loader.Cancel();
        }

        /// <summary>
        /// Sets the progress and logs the completion time once it is done.
        /// </summary>
        /// <param name="progress"></param>
        void ReportUpdateProgress(int progress)
        {
            this.UpdateProgress = progress;

            // A value of 100 or more counts as finished, and the completion time is logged on each
            // such report.
            if (progress >= 100)
            {
                this.AddProgressStatus(string.Format(ResourceStrings.GetString(6188), DateTime.Now));
            }
        }

        /// <summary>
        /// Call this when the background loader reports progress.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ProgressChangedHandler(object sender, ProgressChangedEventArgs e)
        {
            this.ReportUpdateProgress(e.ProgressPercentage);
        }

        /// <summary>
        /// Call this when the background loader reports a status message.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void LoaderStatusChanged(object sender, MessageEventArgs e)
        {
            this.AddProgressStatus(e.Message);
        }

        /// <summary>
        /// Call this when the background loader completes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void RunWorkerCompletedHandler(object sender, RunWorkerCompletedEventArgs e)
        {
            // The busy state and progress are reset before the result is examined, so the commands
            // become available again on every outcome.
            this.ApplyingUpdate = false;
            this.UpdateProgress = 0;

            // Result throws on a cancelled run or one that ended with Error, so it is read only
            // when the run was neither. Error, or a Result that is an Exception, is a failure; any
            // other object is taken as success.
            if (!e.Cancelled && null != (e.Error ?? e.Result))
            {
                Exception error = e.Error ?? e.Result as Exception;

                if (null != error)
                {
                    this.AddProgressStatus(string.Format(ResourceStrings.GetString(6846), error.Message, DateTime.Now));

                    // The inner exception gets its own line, since the outer message alone may not
                    // hold the cause.
                    if (null != error.InnerException)
                    {
                        this.AddProgressStatus(string.Format(ResourceStrings.GetString(6944), error.InnerException.Message));
                    }
                }
                else
                {
                    this.AddProgressStatus(string.Format(ResourceStrings.GetString(6728), DateTime.Now));
                }
            }
            else if (!e.Cancelled)
            {
                this.AddProgressStatus(string.Format(ResourceStrings.GetString(6650), DateTime.Now));
            }
            else
            {
                this.AddProgressStatus(string.Format(ResourceStrings.GetString(6572), DateTime.Now));
            }
        }

        /// <summary>
        /// Call this from the OpenUpdateFile command.
        /// </summary>
        void FetchUpdateCommandExecute()
        {
            string directory = this.GetInitialDirectory();
            string currentFileName = this.GetCurrentFileName();
            string filter = ResourceStrings.GetString(7226);

            // A cancelled dialog returns null or empty, and the current file name is then kept.
            string fileName = DialogHelpers.ShowOpenFileDialog(directory, filter, currentFileName) as string;

            if (!string.IsNullOrEmpty(fileName))
            {
                this.UpdateFileName = fileName;
            }
        }

        /// <summary>
        /// Gets the directory the file dialog starts in.
        /// </summary>
        /// <returns></returns>
        string GetInitialDirectory()
        {
            string currentDirectory = Environment.CurrentDirectory;

            // The dialog opens first in the current file's folder if it still exists, then in the
            // saved default directory, and finally in the process working directory.
            if (!string.IsNullOrEmpty(this.UpdateFileName))
            {
                FileInfo fileInfo = new FileInfo(this.UpdateFileName);

                // Directory is null for a root path, and this line would then throw.
                if (fileInfo.Directory.Exists)
                    return fileInfo.Directory.FullName;
            }

            string defaultDirectory = Settings.Default.DefaultDirectory;

            if (string.IsNullOrEmpty(defaultDirectory) || !Directory.Exists(defaultDirectory))
                return currentDirectory;

            return defaultDirectory;
        }

        /// <summary>
        /// Gets the name of the current update file without its directory.
        /// </summary>
        /// <returns></returns>
        string GetCurrentFileName()
        {
            string name = null;

            if (!string.IsNullOrEmpty(this.UpdateFileName))
            {
                FileInfo fileInfo = new FileInfo(this.UpdateFileName);
                name = fileInfo.Name;
            }

            return name;
        }

        void ReadFileVersionCommandExecute()
        {
            try
            {
                // The version is read straight from the file each time, so nothing is cached
                // between reads.
                FlashImage updateFile = PageExporter.LoadImage(this.UpdateFileName);

                // With either the text or the tag empty, the file is reported with a fixed message
                // instead of a partial version line.
                if (string.IsNullOrEmpty(updateFile.ReadPageBeText()) || string.IsNullOrEmpty(updateFile.ReadPageBeTag()))
                {
                    this.UpdateInfo = ResourceStrings.GetString(7002);
                    return;
                }

                this.UpdateInfo = string.Format(ResourceStrings.GetString(7126),
                    updateFile.ReadPageBeLabel(), updateFile.ReadPageBeTag(), updateFile.ReadPageBeText());
            }
            catch (ApplicationException appException)
            {
                this.UpdateInfo = appException.Message;
            }
            catch (Exception exception)
            {
                this.UpdateInfo = string.Format(ResourceStrings.GetString(7174), exception.Message);
            }
        }

        /// <summary>
        /// Reads the model and serial number of the connected unit.
        /// </summary>
        void ReadUnitVersionCommandExecute()
        {
            // The port is opened before the session starts, and every exit path below calls
            // Disconnect so the port is not left open.
            GarveNia2 programmer = GarveNia2.GetInstance();
            programmer.PortName = this.ComPortSelection;

            try
            {
                // A failure to open the port or start the session returns early with its own
                // message, after disconnecting here, because the finally block below only covers
                // detection.
                programmer.Connect();
                DeviceDetector.StartSession();
            }
            catch (ApplicationException appException)
            {
                this.UnitInfo = appException.Message;
                programmer.Disconnect();
                return;
            }
            catch (Exception exception)
            {
                this.UnitInfo = string.Format(ResourceStrings.GetString(5892), exception.Message);
                programmer.Disconnect();
                return;
            }

            try
            {
                DeviceDetector detector = new DeviceDetector();

                // GetModeFlag().Value throws if the flag has no value; the catch below then
                // reports that as a failure message.
                if (detector.IsDeviceOk())
                    this.UnitInfo = string.Format(ResourceStrings.GetString(5948), detector.GetModel(), detector.GetSerial(),
                        detector.GetModeFlag().Value ? ResourceStrings.GetString(6002) : "", detector.GetFlags());
                else
                    this.UnitInfo = ResourceStrings.GetString(6008);
            }
            catch (Exception exception)
            {
                this.UnitInfo = string.Format(ResourceStrings.GetString(6132), exception.Message);
            }
            finally
            {
                // Disconnect runs whether detection succeeds, reports a bad device, or throws.
                programmer.Disconnect();
            }
        }

        public bool CanReadUnitVersion()
        {
            // Reading the unit is blocked during an update, since both use the serial port.
            return (!this.ApplyingUpdate && this.ComPortSelected);
        }

        public bool CanReadFileVersion()
        {
            return (!this.ApplyingUpdate && this.UpdateFileSelected);
        }

        bool CanFetchUpdateCommandExecute()
        {
            return !this.ApplyingUpdate;
        }

        public bool CanApplyUpdate()
        {
            // Applying needs a port and a file and no update already running, so two runs never
            // overlap.
            return (!this.ApplyingUpdate && this.ComPortSelected && this.UpdateFileSelected);
        }

        public bool IsUpdating()
        {
            return this.ApplyingUpdate;
        }

        #endregion // Methods
    }
}
