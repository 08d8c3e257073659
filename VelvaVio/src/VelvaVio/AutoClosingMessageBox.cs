using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace VelvaVio
{
    public static class AutoClosingMessageBox
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        private const uint WM_CLOSE = 0x0010;

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Returns at once. The box runs on its own thread and is closed when the token is
        /// cancelled. It is found by caption, so the caption should be unique among top-level
        /// windows. Until cancellation, the waiting task holds a pool thread.
        /// </summary>
        public static void Show(string text, string caption, CancellationToken token)
        {
            // Show the MessageBox using Thread but without blocking thread
            Thread thread = new Thread(() => MessageBox.Show(text, caption));
            thread.SetApartmentState(ApartmentState.STA); // Needs to be STA for UI
            // A background thread keeps an open box from holding the process alive.
            thread.IsBackground = true;
            thread.Start();

            Task.Run(() =>
            {
                // Block until the cancellation is requested (this is what blocks this Task only)
                token.WaitHandle.WaitOne();

                SpinWait spinner = new SpinWait();
                while (thread.IsAlive)
                {
                    IntPtr hWnd = FindWindow(null, caption);
                    // Nothing is posted if the box is already dismissed. PostMessage queues WM_CLOSE
                    // to the dialog's own thread.
                    if (hWnd != IntPtr.Zero)
                    {
                        // Close the dialog by sending a WM_CLOSE message to it
                        PostMessage(hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                        break;
                    }
                    spinner.SpinOnce();
                }
            });
        }
    }
}
