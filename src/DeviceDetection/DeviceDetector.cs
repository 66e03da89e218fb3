using System;
using Belsafen.Serial;
using Devices;
using FirmwareImages;

namespace DeviceDetection
{
    /// <summary>
    /// Reads the header at the start of page BE of the connected unit: model, serial number and
    /// flags.
    /// </summary>
    public class DeviceDetector
    {
        private readonly FlashImage header = new FlashImage();

        /// <summary>
        /// Sends the exit step, which the monitor answers with "command not recognized", as
        /// flashing does.
        /// </summary>
        public static void StartSession()
        {
            GarveNia2 programmer = GarveNia2.GetInstance();
            programmer.WriteBytes(PageBuilder.CarriageReturnCommand());
            programmer.ReadResponse();
        }

        /// <summary>
        /// Reads the 32 header bytes at 0x4000; the count byte of the command is the number of
        /// bytes less one.
        /// </summary>
        public DeviceDetector()
        {
            GarveNia2 programmer = GarveNia2.GetInstance();
            programmer.WriteBytes(PageBuilder.BuildReadBlockCommand(0x4000, 32 - 1));
            header.SetPageBe(programmer.ReadBytes(32));
        }

        public ushort GetModel()
        {
            return header.ReadPageBeWord();
        }

        public ushort GetSerial()
        {
            return header.ReadPageBeTrailerWord();
        }

        public string GetFlags()
        {
            return BitConverter.ToString(header.ExtractPageBeSegment());
        }

        /// <summary>
        /// The first flag byte: 1 is true, 0 false, anything else has no value.
        /// </summary>
        public bool? GetModeFlag()
        {
            switch (header.ExtractPageBeSegment()[0])
            {
                case 1:
                    return true;
                case 0:
                    return false;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A model of 0xFFFF is erased flash: no firmware on the unit.
        /// </summary>
        public bool IsDeviceOk()
        {
            return GetModel() != 0xFFFF;
        }
    }
}
