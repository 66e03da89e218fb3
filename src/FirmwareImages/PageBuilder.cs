/*
 * Turns a flash image into an ordered list of serial command packets for programming a device, and
 * also builds fixed packets for erasing, resetting and sending a carriage return. Each page
 * builder emits a page-select header first and then 256-byte write-block frames aimed at addresses
 * from 32768, so a header must come before the frames it applies to. Frames whose payload is all
 * 255 are dropped through IsBlank. Every command that carries an address puts the opcode first and
 * the 16-bit address high byte first, whatever the host byte order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alpha.Controllers.GarveNia;
using Devices;

namespace FirmwareImages
{
    public static class PageBuilder
    {
        public static List<byte[]> CreateBootPageList(object image)
        {
            List<byte[]> pages = new List<byte[]>();
            // The footer goes to address 65408 as a single block. Its length must be between 1 and
            // 256, or BuildWriteBlockCommand throws.
            byte[] block = BuildWriteBlockCommand(65408, ((FlashImage)image).ReadPageBfFooter(), ((FlashImage)image).ReadPageBfFooter().Length, 0);
            // The header and the block are added only when the footer holds a byte other than 255.
            // Otherwise the returned list is empty.
            if (IsBlank(block))
            {
                pages.Add(BuildPageHeader(Hcs12PageId.PageBF));
                pages.Add(block);
            }

            return pages;
        }

        public static List<byte[]> BuildPagesForIds(object image)
        {
            if (image == null)
            {
                throw new ArgumentNullException(StringResources.ResourceStrings.f2culSPJYK(3706));
            }

            List<byte[]> pages = new List<byte[]>();
            List<Hcs12PageId> pageIds = ((FlashImage)image).GetPresentPageIds();
            foreach (Hcs12PageId pageId in pageIds)
            {
                // Pages BE and BF are skipped here because the other builders in this class emit
                // them.
                if (pageId == Hcs12PageId.PageBE || pageId == Hcs12PageId.PageBF)
                {
                    continue;
                }

                pages.Add(BuildPageHeader(pageId));
                // Each page's data must be exactly 16384 bytes, or SplitIntoPages throws.
                pages.AddRange(SplitIntoPages(((FlashImage)image).GetPageData(pageId)));
            }

            return pages;
        }

        public static List<byte[]> BuildEepromPages(object image)
        {
            List<byte[]> pages = new List<byte[]>();
            pages.Add(BuildPageHeader(Hcs12PageId.PageBE));
            // The page data is checked by SplitIntoPages, which rejects null or any length other
            // than 16384.
            pages.AddRange(SplitIntoPages(((FlashImage)image).GetPageBe()));
            return pages;
        }

        public static List<byte[]> BuildUserFlashPages(object image)
        {
            if (image == null)
            {
                throw new ArgumentNullException(StringResources.ResourceStrings.f2culSPJYK(3724));
            }

            if (((FlashImage)image).GetPageBf() == null)
            {
                throw new ArgumentNullException(StringResources.ResourceStrings.f2culSPJYK(3742));
            }

            if (((FlashImage)image).GetPageBf().Length != 16384)
            {
                throw new ArgumentOutOfRangeException(StringResources.ResourceStrings.f2culSPJYK(3766), string.Format(StringResources.ResourceStrings.f2culSPJYK(3790), 16384, ((FlashImage)image).GetPageBf().Length));
            }

            List<byte[]> pages = new List<byte[]>();
            pages.Add(BuildPageHeader(Hcs12PageId.PageBF));
            // The whole 16384-byte page is validated, but only the first 14336 bytes are framed
            // here. That gives 56 frames at addresses 32768 through 46848, and the last 2048 bytes
            // are not part of this list.
            for (int offset = 0; offset < 14336; offset += 256)
            {
                byte[] frame = GetPageFrameAt(Convert.ToUInt16(32768 + offset), ((FlashImage)image).GetPageBf(), offset);
                if (IsBlank(frame))
                {
                    pages.Add(frame);
                }
            }

            return pages;
        }

        public static List<byte[]> SplitIntoPages(object data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(StringResources.ResourceStrings.f2culSPJYK(3918));
            }

            if (((Array)data).Length != 16384)
            {
                throw new ArgumentOutOfRangeException(StringResources.ResourceStrings.f2culSPJYK(3942), string.Format(StringResources.ResourceStrings.f2culSPJYK(3966), 16384, ((Array)data).Length));
            }

            List<byte[]> pages = new List<byte[]>();
            // This makes 64 frames of 256 bytes. Offset 0 goes to address 32768 and offset 16128
            // goes to 48896.
            for (int offset = 0; offset < 16384; offset += 256)
            {
                byte[] frame = GetPageFrameAt(Convert.ToUInt16(32768 + offset), data, offset);
                if (IsBlank(frame))
                {
                    pages.Add(frame);
                }
            }

            return pages;
        }

        public static byte[] EraseAllCommand()
        {
            byte[] command = new byte[1];
            command[0] = Convert.ToByte(BelsafenSerialCommands.EraseAll);
            return command;
        }

        public static byte[] BuildResetCommand(byte mode)
        {
            byte[] command = new byte[2];
            command[0] = Convert.ToByte(BelsafenSerialCommands.Reset);
            command[1] = mode;
            return command;
        }

        public static byte[] EraseEepromCommand()
        {
            byte[] command = new byte[1];
            command[0] = Convert.ToByte(BelsafenSerialCommands.EraseEEPROM);
            return command;
        }

        public static byte[] CarriageReturnCommand()
        {
            byte[] command = new byte[1];
            // 13 is the ASCII carriage return.
            command[0] = 13;
            return command;
        }

        public static byte[] BuildPageHeader(Hcs12PageId pageId)
        {
            // Only the low 7 bits of the id are kept, so a value of 190 would become 62. The
            // result is written as one byte to address 48.
            byte page = Convert.ToByte(Convert.ToByte(pageId) & 127);
            return BuildWriteByteCommand(48, page);
        }

        public static byte[] BuildReadBlockCommand(ushort address, byte count)
        {
            byte[] command = new byte[4];
            command[0] = Convert.ToByte(BelsafenSerialCommands.ReadBlock);
            byte[] addressBytes = BitConverter.GetBytes(address);
            // The address is sent high byte first, while BitConverter gives host order.
            // Little-endian hosts therefore reverse it, so 32768 becomes 128, 0.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(addressBytes);
            }

            Array.Copy(addressBytes, 0, command, 1, 2);
            // Unlike in a write-block frame, the count here is stored as given, not minus one.
            command[3] = count;
            return command;
        }

        public static byte[] BuildWriteByteCommand(ushort address, byte value)
        {
            byte[] command = new byte[4];
            command[0] = Convert.ToByte(BelsafenSerialCommands.WriteByte);
            byte[] addressBytes = BitConverter.GetBytes(address);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(addressBytes);
            }

            Array.Copy(addressBytes, 0, command, 1, 2);
            command[3] = value;
            return command;
        }

        public static byte[] GetPageFrame(ushort address, object data)
        {
            // Always frames the first 256 bytes of data.
            return BuildWriteBlockCommand(address, data, 256, 0);
        }

        public static byte[] GetPageFrameAt(ushort address, object data, int offset)
        {
            return BuildWriteBlockCommand(address, data, 256, offset);
        }

        public static byte[] BuildWriteBlockCommand(ushort address, object data, int length, int offset)
        {
            if (data == null)
            {
                throw new ArgumentNullException(StringResources.ResourceStrings.f2culSPJYK(4094));
            }

            // The length travels in one byte as length minus one, so 1 to 256 bytes fit in one
            // frame.
            if (length > 256 || length < 1)
            {
                throw new ArgumentOutOfRangeException(string.Format(StringResources.ResourceStrings.f2culSPJYK(4106), length));
            }

            // Offset plus length must stay within the array. For example, a 16384-byte page with
            // offset 16128 and length 256 ends exactly at its last byte.
            if (((Array)data).Length - offset < length)
            {
                throw new ArgumentOutOfRangeException(StringResources.ResourceStrings.f2culSPJYK(4244), string.Format(StringResources.ResourceStrings.f2culSPJYK(4256), offset + length, ((Array)data).Length));
            }

            // The layout is opcode, address high byte, address low byte, length minus one, then
            // the payload. A 256-byte payload gives a 260-byte frame with 255 in byte 3.
            byte[] command = new byte[length + 4];
            command[0] = Convert.ToByte(BelsafenSerialCommands.WriteBlock);
            byte[] addressBytes = BitConverter.GetBytes(address);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(addressBytes);
            }

            Array.Copy(addressBytes, 0, command, 1, 2);
            command[3] = Convert.ToByte(length - 1);
            Array.Copy((Array)data, offset, command, 4, length);
            return command;
        }

        /// <summary>
        /// Returns true as soon as a payload byte after the 4-byte header differs from 255, and
        /// false when the whole payload is 255. Callers keep a frame only when this returns true.
        /// </summary>
        public static bool IsBlank(object frame)
        {
            if (frame == null)
            {
                throw new ArgumentNullException(StringResources.ResourceStrings.f2culSPJYK(4384));
            }

            // A frame needs the 4 header bytes plus at least one payload byte.
            if (((Array)frame).Length < 5)
            {
                throw new ArgumentOutOfRangeException(StringResources.ResourceStrings.f2culSPJYK(4420), StringResources.ResourceStrings.f2culSPJYK(4456));
            }

            for (int i = 4; i < ((Array)frame).Length; i++)
            {
                if (((byte[])frame)[i] != 255)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
