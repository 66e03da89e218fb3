using System.Collections.Generic;
using FirmwareUpdater;
using Xunit;

namespace GarveNia.Tests
{
    /// <summary>
    /// The rules that the window's buttons rest on, through the view model that the window's
    /// markup creates.
    /// </summary>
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
    }
}
