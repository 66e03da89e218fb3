using System;
using App.CommandLine;
using Belsafen.Serial;
using ConsoleInterop;
using Devices;
using PageExport;

namespace DeviceAutomation
{
    /// <summary>
    /// The console side of the start: the switches that are handled without the programming
    /// window.
    /// </summary>
    public static class DeviceInstaller
    {
        /// <summary>
        /// Handles the help, port list and programming switches on the console; false when none of
        /// them was given, and the window is to open.
        /// </summary>
        public static bool InstallDevice(object options)
        {
            LaunchOptions launchOptions = (LaunchOptions)options;

            if (launchOptions.GetHasOverride())
            {
                ConsoleHelper.AttachToParentConsole();
                launchOptions.ShowHelp();
                return true;
            }

            if (launchOptions.GetHasProfile())
            {
                ConsoleHelper.AttachToParentConsole();
                launchOptions.PrintNonEmptySettings();
                return true;
            }

            if (launchOptions.GetHasConfigFile())
            {
                ConsoleHelper.AttachToParentConsole();
                ProgramDevice(launchOptions);
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when a failure belongs on the console: the options asked to program without the
        /// window. Null, from a command line that could not be read, is false.
        /// </summary>
        public static bool CanInstallDevice(object options)
        {
            LaunchOptions launchOptions = options as LaunchOptions;
            return launchOptions != null && launchOptions.GetHasConfigFile();
        }

        private static void ProgramDevice(LaunchOptions options)
        {
            if (!options.ComPort.HasValue)
            {
                LaunchOptions.PrintFailure("No COM port was given.");
                return;
            }

            if (options.GetFilename() == null)
            {
                LaunchOptions.PrintFailure("No firmware file was given.");
                return;
            }

            FlashImage image = PageExporter.LoadImage(options.GetFilename());
            GarveNia2 programmer = GarveNia2.GetInstance();
            programmer.SetPortNumber(options.ComPort.Value);
            programmer.Connect();

            try
            {
                Action<int> onProgress = percent => Console.WriteLine(percent + "%");

                if (options.FactoryInstall)
                    PageExporter.FlashOldSystem(Console.WriteLine, onProgress, image);
                else
                    PageExporter.FlashNewSystem(Console.WriteLine, onProgress, image);
            }
            finally
            {
                programmer.Disconnect();
            }
        }
    }
}
