/*
 * Builds the main window's view model: the constructor pairs each command's action with its
 * can-run check, then restores the stored port choice, and the helpers refresh the port list and
 * the progress messages. The port list is replaced by a new collection, while the progress
 * messages live in a plain list that is changed in place. In both cases a property-change notice
 * is what makes bound controls show the new contents.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Belsafen.Serial;
using Commanding;

namespace FirmwareUpdater
{
    public partial class FirmwareUpdateViewModel
    {
        /// <summary>
        /// Made by the main window's markup: creates the commands, then selects the stored port.
        /// </summary>
        public FirmwareUpdateViewModel()
        {
            this.progressStatuses = new List<string>();
            this.InitializeLoader();

            this.ReadUnitVersionCommand = new RelayCommand(this.ReadUnitVersionCommandExecute, this.CanReadUnitVersion);
            this.ReadFileVersionCommand = new RelayCommand(this.ReadFileVersionCommandExecute, this.CanReadFileVersion);
            this.OpenUpdateFileCommand = new RelayCommand(this.FetchUpdateCommandExecute, this.CanFetchUpdateCommandExecute);
            this.ApplyUpdateCommand = new RelayCommand(this.ApplyUpdateCommandExecute, this.CanApplyUpdate);
            // The cancel command is passed to SetPendingCommand rather than assigned, and its
            // can-run check is IsUpdating, so it is enabled only while an update runs.
            this.SetPendingCommand(new RelayCommand(this.CancelUpdateCommandExecute, this.IsUpdating));
            // The menu commands can always run.
            this.MenuExitCommand = new RelayCommand(this.MenuExitCommandExecute, () => true);
            this.MenuAboutCommand = new RelayCommand(this.MenuAboutCommandExecute, () => true);
            this.MenuRefreshSerialPortsCommand = new RelayCommand(this.MenuRefreshSerialPortsExecute, () => true);
            this.MenuDisplaySerialPortsCommand = new RelayCommand(this.MenuDisplaySerialPortsExecute, () => true);
            this.MenuFactoryInstallCommand = new RelayCommand(this.MenuFactoryInstallExecute, () => true);

            this.RestoreComPortSelection();
        }

        /// <summary>
        /// Fills the port list with the ports of this computer, sorted by name.
        /// </summary>
        void LoadSerialPorts()
        {
            // OrderBy uses the default string comparison, so "COM10" sorts before "COM3" because
            // '1' comes before '3'. The collection is a new instance each time, so bindings see it
            // only through the notice on the next line.
            this.comPortNames = new ObservableCollection<string>(GarveNia2.ListPortNames().OrderBy(name => name));
            this.RaisePropertyChanged(nameof(ComPortNames));
        }

        void AddProgressStatus(string status)
        {
            // progressStatuses does not announce its own changes, so each add or clear raises
            // ProgressMessages for bound controls to read it again.
            this.progressStatuses.Add(status);
            this.RaisePropertyChanged(nameof(ProgressMessages));
        }

        void ClearProgressStatuses()
        {
            this.progressStatuses.Clear();
            this.RaisePropertyChanged(nameof(ProgressMessages));
        }
    }
}
