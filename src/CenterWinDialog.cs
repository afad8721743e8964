/*
 * Centers a dialog box over its owner form. The constructor queues a search on the owner's message
 * queue. Each search enumerates the current thread's windows and moves the first one with the
 * standard dialog class name. Create it just before showing the dialog and dispose it afterwards.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;


namespace TelviDex
{
    class CenterWinDialog : IDisposable
    {
        /// <summary>
        /// Counts queued searches that found nothing. It is set to -1 by Dispose, which makes any
        /// search still queued return at once.
        /// </summary>
        private int mTries;
        private Form mOwner;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        private delegate bool EnumThreadWndProc(IntPtr hWnd, IntPtr lp);

        [DllImport("user32.dll")]
        private static extern bool EnumThreadWindows(int tid, EnumThreadWndProc callback, IntPtr lp);

        [DllImport("kernel32.dll")]
        private static extern int GetCurrentThreadId();

        [DllImport("user32.dll")]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder buffer, int buflen);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT rc);

        [DllImport("user32.dll")]
        private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int w, int h, bool repaint);

        // Constructor.  Pass it the dialog's owner
        public CenterWinDialog(Form owner)
        {
            mOwner = owner;
            // BeginInvoke only queues the search, so it runs once the UI thread pumps messages,
            // for example inside the modal loop of a dialog shown next.
            owner.BeginInvoke(new MethodInvoker(findDialog));
        }

        private void findDialog()
        {
            // Enumerate windows to find the message box
            if (mTries < 0) return;
            EnumThreadWndProc callback = new EnumThreadWndProc(checkWindow);
            if (EnumThreadWindows(GetCurrentThreadId(), callback, IntPtr.Zero))
            {
                // EnumThreadWindows returns true when no callback stopped it, meaning no dialog
                // was found yet. The search then re-queues itself, up to 10 times in all.
                if (++mTries < 10) mOwner.BeginInvoke(new MethodInvoker(findDialog));
            }
        }

        private bool checkWindow(IntPtr hWnd, IntPtr lp)
        {
            // Checks if <hWnd> is a dialog
            StringBuilder sb = new StringBuilder(260);
            GetClassName(hWnd, sb, sb.Capacity);
            if (sb.ToString() != "#32770") return true;
            // Got it
            Rectangle frmRect = new Rectangle(mOwner.Location, mOwner.Size);
            RECT dlgRect;
            GetWindowRect(hWnd, out dlgRect);
            // Example: an owner at x 100 with width 800 and a dialog of width 300 gives x = 100 +
            // (800 - 300) / 2 = 350. The dialog's size is kept.
            MoveWindow(hWnd,
                frmRect.Left + (frmRect.Width - dlgRect.Right + dlgRect.Left) / 2,
                frmRect.Top + (frmRect.Height - dlgRect.Bottom + dlgRect.Top) / 2,
                dlgRect.Right - dlgRect.Left,
                dlgRect.Bottom - dlgRect.Top, true);
            return false;
        }
        public void Dispose()
        {
            mTries = -1;
        }
    }
}
