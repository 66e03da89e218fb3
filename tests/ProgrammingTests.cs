using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BackgroundLoading;
using Belsafen.Serial;
using DeviceDetection;
using Devices;
using PageExport;
using Stubs;
using Xunit;

namespace GarveNia.Tests
{
    /// <summary>
    /// Programming a unit against the stand-in board. GarveNia2 is one shared programmer, so these
    /// tests run one at a time.
    /// </summary>
    [Collection("Board")]
    public class ProgrammingTests : IDisposable
    {
        private const string PortName = "COM7";
        private const int PageSize = SerialMonitor.PageSize;

        private readonly SerialMonitor board = new SerialMonitor(PortName);
        private readonly GarveNia2 programmer = GarveNia2.GetInstance();

        public ProgrammingTests()
        {
            programmer.PortName = PortName;
        }

        public void Dispose()
        {
            // The programmer lets go of the port before the board closes its terminal and removes
            // the link.
            programmer.Disconnect();
            board.Dispose();
        }

        /// <summary>
        /// A raw image of the pages BE, BF, 38.. with distinct data per page, some 256-byte runs of
        /// 0xFF, and a header at the start of page BE: model 0x1234, serial 0x5678, mode flag 1.
        /// </summary>
        private static byte[] MakeImage(int pageCount)
        {
            byte[] image = new byte[pageCount * PageSize];
            for (int i = 0; i < image.Length; i++)
                image[i] = (byte)(i % 251 + i / PageSize);
            for (int page = 0; page < pageCount; page++)
                for (int i = 0; i < 256; i++)
                    image[page * PageSize + 0x1000 + page * 0x100 + i] = 0xFF;
            // Model 0x1234 in bytes 0-1, serial 0x5678 in bytes 2-3, and byte 4, the first flag
            // byte, set to 1.
            new byte[] { 0x12, 0x34, 0x56, 0x78, 0x01 }.CopyTo(image, 0);
            return image;
        }

        private static FlashImage ReadImage(byte[] image)
        {
            // ReadImageFile takes a path, so the bytes go through a temporary file that is deleted
            // even if reading fails.
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, image);
                return PageExporter.ReadImageFile(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        private static byte[] PageOf(byte[] image, int index)
        {
            return image.Skip(index * PageSize).Take(PageSize).ToArray();
        }

        [Fact]
        public void FlashNewSystemWritesEveryPageOfTheFile()
        {
            byte[] image = MakeImage(8);
            var progress = new List<int>();

            programmer.Connect();
            PageExporter.FlashNewSystem(message => { }, progress.Add, ReadImage(image));

            // File pages 2 to 7 land on board pages 0x38 to 0x3D, and file page 0 (BE) lands on
            // 0x3E.
            for (int page = 0x38; page <= 0x3D; page++)
                Assert.Equal(PageOf(image, page - 0x38 + 2), board.GetPage(page));
            Assert.Equal(PageOf(image, 0), board.GetPage(0x3E));
            // On board page 0x3F the test expects the first 14336 bytes of BF and its last 128
            // bytes at 0x3F80. The range 0x3800-0x3F7F between them stays erased.
            byte[] expected = Enumerable.Repeat((byte)0xFF, PageSize).ToArray();
            Array.Copy(image, PageSize, expected, 0, 14336);
            Array.Copy(image, 2 * PageSize - 128, expected, 0x3F80, 128);
            Assert.Equal(expected, board.GetPage(0x3F));
            // No write-block frame may carry only 0xFF data.
            Assert.DoesNotContain(board.GetCommands(), command => command[0] == 0xA8 && command.Skip(4).All(b => b == 0xFF));
            Assert.Equal(100, progress.Last());
        }

        [Fact]
        public void FlashOldSystemAlsoErasesTheEeprom()
        {
            programmer.Connect();
            PageExporter.FlashOldSystem(message => { }, progress => { }, ReadImage(MakeImage(2)));

            List<byte> opcodes = board.GetCommands().Select(command => command[0]).ToList();
            Assert.Contains((byte)0xB9, opcodes);
            // IndexOf gives the first occurrence. If EraseAll never came it would give -1 and the
            // check would fail.
            Assert.True(opcodes.IndexOf(0xB9) < opcodes.IndexOf(0xB6));
        }

        [Fact]
        public void DeviceDetectorReadsTheHeaderOfTheFlashedUnit()
        {
            byte[] image = MakeImage(2);
            programmer.Connect();
            PageExporter.FlashNewSystem(message => { }, progress => { }, ReadImage(image));

            // The session step goes first, with its reply read, before the header read.
            DeviceDetector.StartSession();
            var detector = new DeviceDetector();

            Assert.True(detector.IsDeviceOk());
            Assert.Equal(0x1234, detector.GetModel());
            Assert.Equal(0x5678, detector.GetSerial());
            Assert.Equal(BitConverter.ToString(image, 4, 28), detector.GetFlags());
            Assert.True(detector.GetModeFlag());
        }

        [Fact]
        public void ReplyWithAnErrorCodeFailsWaitForPrompt()
        {
            programmer.Connect();
            // DeviceInfo is no command of this monitor: it answers "not recognized".
            programmer.WriteBytes(new byte[] { 0xB7 });

            // The stub answers an unknown opcode with 0xE1 0x00 '>', and WaitForPrompt must turn
            // that into an ApplicationException.
            Assert.Throws<ApplicationException>(() => programmer.WaitForPrompt());
        }

        private async Task<RunWorkerCompletedEventArgs> Load(bool cancel)
        {
            var loader = new BackgroundLoader();
            var completed = new TaskCompletionSource<RunWorkerCompletedEventArgs>();
            loader.LoadCompleted += (sender, e) => completed.TrySetResult(e);

            loader.LoadAsync(PortName, ReadImage(MakeImage(2)), false);
            // Cancel comes straight after the start, while the load is still under way.
            if (cancel)
                loader.Cancel();

            // If LoadCompleted never fires, WhenAny returns the delay after 60 seconds and the
            // assertion fails instead of hanging the test.
            Assert.Same(completed.Task, await Task.WhenAny(completed.Task, Task.Delay(TimeSpan.FromSeconds(60))));
            return completed.Task.Result;
        }

        [Fact]
        public async Task BackgroundLoaderEndsDoneCancelledOrWithTheError()
        {
            RunWorkerCompletedEventArgs done = await Load(cancel: false);
            Assert.False(done.Cancelled);
            Assert.Null(done.Result);

            Assert.True((await Load(cancel: true)).Cancelled);

            // A silent board takes commands but never replies. The test expects the failure in
            // Result, as an ApplicationException wrapping a TimeoutException.
            board.Silent = true;
            var error = Assert.IsType<ApplicationException>((await Load(cancel: false)).Result);
            Assert.IsType<TimeoutException>(error.InnerException);
        }
    }
}
