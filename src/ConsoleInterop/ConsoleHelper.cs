/*
 * Gives a Windows GUI process a console. It first tries to join the console of the process that
 * started it, and creates a new one only if that fails.
 */
using System.Runtime.InteropServices;
namespace ConsoleInterop {
    public static class ConsoleHelper {
        /// <summary>
        /// Minus one tells AttachConsole to use the parent process's console.
        /// </summary>
        private const int AttachParentProcess = -1;
        [DllImport("kernel32", EntryPoint = "AllocConsole", SetLastError = true)]
        private static extern bool AllocConsole();
        [DllImport("kernel32.dll", EntryPoint = "AttachConsole")]
        private static extern bool AttachConsole(int processId);
        public static bool AttachOrAllocConsole() {
            bool attached=AttachConsole(AttachParentProcess);
            if (!attached)
                attached=AllocConsole();
            return attached;
        }
        public static bool AttachToParentConsole() {
            bool e=AttachConsole(AttachParentProcess);
            return e;
        }
    }
}
