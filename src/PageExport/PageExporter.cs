/*
 * Flashes a device through the programmer from GarveNia2.GetInstance() and loads flash images from
 * files. FlashOldSystem and FlashNewSystem both end in FlashInternal. FlashInternal builds every
 * page from the path, erases, writes each page after a prompt, then sends two reset commands,
 * reporting text through onMessage and percentages through onProgress. LoadImage chooses
 * ReadProgrammedPages or ReadImageFile by file extension, and both wrap read failures in
 * ApplicationException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Alpha.Controllers.GarveNia;
using Devices;
using FirmwareImages;
using Belsafen.Serial;
using PageProgramming;
using StringResources;

namespace PageExport {
    public static class PageExporter {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FlashOldSystem(Action<string> onMessage, Action<int> onProgress, object path) {

            // Only onMessage is checked here because it is used before FlashInternal runs;
            // FlashInternal checks the other arguments.
            if (onMessage == null) { throw new ArgumentNullException("onMessage"); }

            GarveNia2 programmer = GarveNia2.GetInstance();

            onMessage("FLASHING -- EXIT");
            programmer.WriteBytes(PageBuilder.CarriageReturnCommand());
            programmer.ReadResponse();

            onMessage("Flashing -- REENTER");
            programmer.WriteBytes(PageBuilder.EraseEepromCommand());
            programmer.WaitForPrompt();

            // The exit step was already sent above, so FlashInternal must not send it again.
            bool skipExit = true;

            FlashInternal(onMessage, onProgress, path, skipExit);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FlashNewSystem(Action<string> onMessage, Action<int> onProgress, object path) {
            // With skipExit false, FlashInternal sends the exit step itself before erasing.
            bool skipExit = false;
            FlashInternal(onMessage, onProgress, path, skipExit);
        }

        /// <summary>
        /// Erases the device, writes all pages built from the file and resets the device.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void FlashInternal(Action<string> onMessage, Action<int> onProgress, object path, bool skipExit) {
            if (onMessage == null) { throw new ArgumentNullException("onMessage"); }
            if (onProgress == null) { throw new ArgumentNullException("onProgress"); }
            if (path == null) { throw new ArgumentNullException("path"); }

            var programmer = GarveNia2.GetInstance();

            // All pages are built before any device traffic, so a failure reading the file throws
            // before the device is erased. They are written in this order: EEPROM, user flash, ID
            // pages, then boot pages.
            var msgs = new List<byte[]>();
            msgs.AddRange((IEnumerable<byte[]>)PageBuilder.BuildEepromPages(path));
            msgs.AddRange((IEnumerable<byte[]>)PageBuilder.BuildUserFlashPages(path));
            msgs.AddRange((IEnumerable<byte[]>)PageBuilder.BuildPagesForIds(path));
            msgs.AddRange((IEnumerable<byte[]>)PageBuilder.CreateBootPageList(path));

            if (!skipExit) {
                onMessage("FLASHING -- EXIT");
                programmer.WriteBytes(PageBuilder.CarriageReturnCommand());
                programmer.ReadResponse();
            }

            onMessage("FLASHING -- CLEAR CRC");
            programmer.WriteBytes(PageBuilder.EraseAllCommand());
            programmer.WaitForPrompt();

            onMessage("FLASHING -- CODE");
            int count = msgs.Count;
            // Each page must be answered by a prompt before the next one is sent; if no pages were
            // built, the loop is skipped and progress jumps straight to 100.
            for (int i = 0; i < count; i++) {
                programmer.WriteBytes(msgs[i]);
                programmer.WaitForPrompt();

                // Dividing by count + 1 keeps loop progress below 100. With 4 pages it reports 0,
                // 20, 40 and 60, and 100 comes only after the reset commands.
                onProgress((i * 100) / (count + 1));
            }

            onMessage("FLASHING -- CHECKSUM");
            // The two reset commands are written back to back, with no wait for a prompt or
            // response after either.
            programmer.WriteBytes(PageBuilder.BuildResetCommand(0));
            programmer.WriteBytes(PageBuilder.BuildResetCommand(13));
            onProgress(100);
        }

        /// <summary>
        /// Loads a flash image from a file; the way it is read depends on the file extension.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FlashImage LoadImage(object path) {
            // The path must be a string, or this cast throws.
            var file = new FileInfo((string)path);
            // Extensions that match the first resource pattern, ignoring case, are read as
            // recorded programmed pages.
            if (Regex.IsMatch(file.Extension, ResourceStrings.f2culSPJYK(382), RegexOptions.IgnoreCase)) {
                return ReadProgrammedPages(path);
            }
            // Any other extension must equal the second resource string, ignoring case, or an
            // ApplicationException naming the extension is thrown.
            if (String.Compare(file.Extension, ResourceStrings.f2culSPJYK(414), true) != 0) {
                throw new ApplicationException(string.Format(ResourceStrings.f2culSPJYK(428), file.Extension));
            }
            return ReadImageFile(path);
        }

        /// <summary>
        /// Reads a flash image directly from a file.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FlashImage ReadImageFile(object path) {
            FlashImage image;
            try {
                image = new FlashImage((string)path);
            } catch (Exception ex) {
                // Any failure while constructing the image becomes an ApplicationException whose
                // text carries the file name and the original message.
                throw new ApplicationException(string.Format(ResourceStrings.f2culSPJYK(572), Path.GetFileName((string)path), ex.Message));
            }
            return image;
        }

        /// <summary>
        /// Builds a flash image from the programmed pages recorded in a file.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FlashImage ReadProgrammedPages(object path) {
            var image = new FlashImage();
            try {
                var tracker = new PageStateTracker((string)path);
                // Every Hcs12PageId value is checked. Pages the tracker does not report as
                // programmed are left as the new image holds them.
                foreach (Hcs12PageId pageId in Enum.GetValues(typeof(Hcs12PageId))) {
                    if (tracker.IsPageProgrammed(pageId)) {
                        image.SetPageData(tracker.ReadPage(pageId), pageId);
                    }
                }
            } catch (Exception ex) {
                // A failure opening the tracker or reading any page discards the partly filled
                // image and reports the file name with the original message.
                throw new ApplicationException(string.Format(ResourceStrings.f2culSPJYK(636), Path.GetFileName((string)path), ex.Message));
            }
            return image;
        }
    }
}
