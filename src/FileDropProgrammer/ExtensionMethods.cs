using System;
using System.Globalization;
using System.Windows;

namespace FileDropProgrammer
{
    /// <summary>
    /// Keeps a window's placement as one invariant text: left, top, width, height and state.
    /// </summary>
    public static class ExtensionMethods
    {
        public static string Placement(this Window window)
        {
            // RestoreBounds holds the normal position and size, also while the window is
            // maximized.
            Rect bounds = window.RestoreBounds;
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}",
                                 bounds.Left, bounds.Top, bounds.Width, bounds.Height, window.WindowState);
        }

        /// <summary>
        /// An empty or unreadable text leaves the window as it is. A minimized window is restored
        /// as a normal one.
        /// </summary>
        public static void Placement(this Window window, string placement)
        {
            string[] parts = (placement ?? string.Empty).Split(',');
            double[] values = new double[4];
            WindowState state;

            if (parts.Length != 5 || !Enum.TryParse(parts[4], out state))
                return;

            for (int i = 0; i < values.Length; i++)
            {
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                    return;
            }

            window.Left = values[0];
            window.Top = values[1];
            window.Width = values[2];
            window.Height = values[3];
            window.WindowState = (state == WindowState.Minimized) ? WindowState.Normal : state;
        }
    }
}
