using System.Collections.Generic;
using Belsafen.Serial;
using FirmwareUpdater;
using Xunit;

namespace GarveNia.Tests
{
    /// <summary>
    /// The rules that the window's buttons rest on, through the view model that the window's
    /// markup creates. Reading the unit uses the shared programmer, so these run with the board
    /// tests, one at a time.
    /// </summary>
    [Collection("Board")]
    public class ViewModelTests
    {
        [Fact]
        public void ChosenFileEnablesReadingItsVersionButApplyingWantsAPort()
        {
            var model = new FirmwareUpdateViewModel();
            var changed = new List<string>();
            model.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            model.UpdateFileName = "firmware.bin";

            Assert.Contains(nameof(model.UpdateFileName), changed);
            Assert.Contains(nameof(model.UpdateFileSelected), changed);
            Assert.True(model.UpdateFileSelected);
            Assert.True(model.CanReadFileVersion());
            Assert.False(model.CanApplyUpdate());
        }

        [Fact]
        public void FactoryInstallChangesTheApplyButtonText()
        {
            var model = new FirmwareUpdateViewModel();
            var changed = new List<string>();
            model.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            model.FactoryInstall = true;

            Assert.Contains(nameof(model.ApplyUpdateButtonText), changed);
        }

        [Fact]
        public void ReadingTheUnitOnAPortThatIsGoneSaysSo()
        {
            var model = new FirmwareUpdateViewModel();
            model.ComPortNames.Add("COM9");
            model.ComPortSelection = "COM9";

            model.ReadUnitVersionCommand.Execute(null);

            Assert.NotNull(model.UnitInfo);
            Assert.False(GarveNia2.GetInstance().IsConnected);
        }
    }
}
