// Stand-in for the HCS12 board and its serial monitor, for the tests only: the board is a device,
// so this is a plain stand-in, not a rebuild. It opens a pseudo-terminal, links a port name such
// as "COM7" in the current folder to it, and answers the monitor commands that PageBuilder frames:
// WriteByte, WriteBlock, ReadBlock, EraseAll, EraseEEPROM and Reset. Its memory is the flash pages
// 0x38 to 0x3F; 0x4000-0x7FFF shows page 0x3E, 0x8000-0xBFFF the page in PPAGE (0x30) and
// 0xC000-0xFFFF page 0x3F.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Stubs
{
    public sealed class SerialMonitor : IDisposable
    {
        public const int PageSize = 0x4000;

        private const byte WriteByte = 0xA2;
        private const byte ReadBlock = 0xA7;
        private const byte WriteBlock = 0xA8;
        private const byte Reset = 0xB4;
        private const byte EraseAll = 0xB6;
        private const byte EraseEeprom = 0xB9;
        private const int PpageRegister = 0x30;

        private readonly int master;
        private readonly string portName;
        private readonly Thread thread;
        private readonly Dictionary<int, byte[]> pages = new Dictionary<int, byte[]>();
        private readonly List<byte[]> commands = new List<byte[]>();
        private readonly List<byte> pending = new List<byte>();
        private int ppage;
        private volatile bool stopping;

        public SerialMonitor(string portName)
        {
            master = posix_openpt(2 | 0x100); // O_RDWR | O_NOCTTY
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new InvalidOperationException("No pseudo-terminal: error " + Marshal.GetLastWin32Error());

            this.portName = portName;
            unlink(portName);
            if (symlink(Marshal.PtrToStringAnsi(ptsname(master)), portName) != 0)
                throw new InvalidOperationException("Cannot link " + portName + ": error " + Marshal.GetLastWin32Error());

            for (int page = 0x38; page <= 0x3F; page++)
                pages[page] = new byte[PageSize];
            Erase();

            thread = new Thread(Run) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// When set, the board takes commands but answers nothing.
        /// </summary>
        public bool Silent { get; set; }

        public byte[] GetPage(int page)
        {
            lock (pages)
                return (byte[])pages[page].Clone();
        }

        /// <summary>
        /// Every whole command received so far, in order.
        /// </summary>
        public List<byte[]> GetCommands()
        {
            lock (commands)
                return new List<byte[]>(commands);
        }

        public void Dispose()
        {
            stopping = true;
            thread.Join();
            close(master);
            unlink(portName);
        }

        private void Run()
        {
            byte[] buffer = new byte[4096];
            PollFd poll = new PollFd { Fd = master, Events = 1 }; // POLLIN
            while (!stopping)
            {
                poll.Revents = 0;
                if (Poll(ref poll, (UIntPtr)1, 50) <= 0)
                    continue;
                int count = (poll.Revents & 1) != 0 ? (int)read(master, buffer, (UIntPtr)buffer.Length) : -1;
                if (count <= 0)
                {
                    // No program has the port open.
                    Thread.Sleep(20);
                    continue;
                }
                for (int i = 0; i < count; i++)
                    Receive(buffer[i]);
            }
        }

        private void Receive(byte value)
        {
            pending.Add(value);
            int length = CommandLength();
            if (length == 0 || pending.Count < length)
                return;

            byte[] command = pending.ToArray();
            pending.Clear();
            lock (commands)
                commands.Add(command);
            Execute(command);
        }

        /// <summary>
        /// The length of the command in pending, or 0 while it is not known yet.
        /// </summary>
        private int CommandLength()
        {
            switch (pending[0])
            {
                case WriteByte:
                case ReadBlock:
                    return 4;
                case WriteBlock:
                    // Byte 3 holds the number of data bytes less one.
                    return pending.Count < 4 ? 0 : 5 + pending[3];
                case Reset:
                    return 2;
                default:
                    return 1;
            }
        }

        private void Execute(byte[] command)
        {
            int address = command.Length >= 3 ? (command[1] << 8) | command[2] : 0;
            lock (pages)
            {
                switch (command[0])
                {
                    case WriteByte:
                        if (address == PpageRegister)
                            ppage = command[3];
                        else
                            Store(address, command[3]);
                        break;
                    case WriteBlock:
                        for (int i = 4; i < command.Length; i++)
                            Store(address + i - 4, command[i]);
                        break;
                    case ReadBlock:
                        byte[] data = new byte[command[3] + 1];
                        for (int i = 0; i < data.Length; i++)
                            data[i] = Load(address + i);
                        Send(data);
                        break;
                    case EraseAll:
                        Erase();
                        break;
                    case EraseEeprom:
                        // No EEPROM is kept: the command is only acknowledged.
                        break;
                    case Reset:
                        return;
                    default:
                        Send(0xE1, 0x00, (byte)'>');
                        return;
                }
            }
            Send(0xE0, 0x00, (byte)'>');
        }

        /// <summary>
        /// In this stub, addresses below 0x4000 map to no page, so writes there are dropped and
        /// reads give 0xFF. A real HCS12 has its registers and RAM in that range.
        /// </summary>
        private byte[] PageAt(int address)
        {
            int page = address < 0x4000 ? -1 : address < 0x8000 ? 0x3E : address < 0xC000 ? ppage : 0x3F;
            byte[] memory;
            return pages.TryGetValue(page, out memory) ? memory : null;
        }

        private void Store(int address, byte value)
        {
            byte[] memory = PageAt(address);
            if (memory != null)
                memory[address % PageSize] = value;
        }

        private byte Load(int address)
        {
            byte[] memory = PageAt(address);
            return memory != null ? memory[address % PageSize] : (byte)0xFF;
        }

        private void Erase()
        {
            foreach (byte[] memory in pages.Values)
                for (int i = 0; i < memory.Length; i++)
                    memory[i] = 0xFF;
        }

        private void Send(params byte[] reply)
        {
            if (!Silent)
                write(master, reply, (UIntPtr)reply.Length);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int posix_openpt(int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int grantpt(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int unlockpt(int fd);

        [DllImport("libc")]
        private static extern IntPtr ptsname(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int symlink(string target, string linkPath);

        [DllImport("libc")]
        private static extern int unlink(string path);

        [DllImport("libc", EntryPoint = "poll")]
        private static extern int Poll(ref PollFd fds, UIntPtr count, int timeout);

        [DllImport("libc")]
        private static extern IntPtr read(int fd, byte[] buffer, UIntPtr count);

        [DllImport("libc")]
        private static extern IntPtr write(int fd, byte[] buffer, UIntPtr count);

        [DllImport("libc")]
        private static extern int close(int fd);
    }
}
