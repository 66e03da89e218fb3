using System;
using App.CommandLine;
using DeviceAutomation;
using StringResources;
using Xunit;

namespace GarveNia.Tests
{
    /// <summary>
    /// The command line through LaunchOptions, as ProgrammerApp reads it. Switch names are hidden
    /// strings: a switch is passed as "--" and the text of the id it is registered under.
    /// </summary>
    public class CommandLineTests
    {
        private static string Switch(int id) => "--" + ResourceStrings.f2culSPJYK(id);

        [Fact]
        public void FlagSwitchIsSetAndLetsLeftoverArgumentsBe()
        {
            var options = new LaunchOptions(new[] { Switch(11696), "one", "two" });

            Assert.True(options.GetHasProfile());
            Assert.False(options.GetHasOverride());
            Assert.Null(options.GetFilename());
        }

        [Fact]
        public void OneLeftoverArgumentIsTheFileAndTwoAreRefused()
        {
            Assert.Equal("firmware.bin", new LaunchOptions(new[] { "firmware.bin" }).GetFilename());
            Assert.Throws<ApplicationException>(() => new LaunchOptions(new[] { "one.bin", "two.bin" }));
        }

        [Fact]
        public void ParserErrorReachesTheCallerWithTheSwitchName()
        {
            // The port switch takes a number, and its own name is no number.
            var error = Assert.Throws<OptionParsing.OptionException>(() => new LaunchOptions(new[] { Switch(11434) }));

            Assert.Equal(Switch(11434), error.OptionName);
        }

        [Fact]
        public void WindowOpensWhenNoConsoleSwitchWasGiven()
        {
            Assert.False(DeviceInstaller.InstallDevice(new LaunchOptions(new[] { "firmware.bin" })));
            Assert.False(DeviceInstaller.CanInstallDevice(null));
        }
    }
}
