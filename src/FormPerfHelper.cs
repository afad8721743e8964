/*
 * Reduces flicker in WinForms controls by turning on double buffering across a control tree, and
 * by suspending and resuming painting of one control via WM_SETREDRAW. Call SuspendDrawing and
 * ResumeDrawing as a pair around bulk updates.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace TelviDex
{
    internal static class FormPerfHelper
    {
        private const int WM_SETREDRAW = 0x000B;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        // 모든 컨트롤 계층에 더블버퍼링 적용
        public static void EnableDoubleBufferingRecursive(Control root)
        {
            if (root == null) return;
            // RDP 세션에서는 DoubleBuffered 대신 RDP 호환 렌더링 사용
            if (SystemInformation.TerminalServerSession) return;
            SetDoubleBuffered(root);
            // The recursion visits every current descendant; controls added later are not covered.
            foreach (Control child in root.Controls)
                EnableDoubleBufferingRecursive(child);
        }

        private static void SetDoubleBuffered(Control c)
        {
            try
            {
                // DoubleBuffered is protected on Control, so it is set through reflection, and any
                // failure is ignored.
                var p = typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
                p?.SetValue(c, true, null);
            }
            catch { }
        }

        // WM_SETREDRAW로 깜빡임 없이 그리기 차단
        public static void SuspendDrawing(Control c)
        {
            // A control without a created handle cannot receive the message, so the call is
            // skipped.
            if (c != null && c.IsHandleCreated)
                SendMessage(c.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
        }

        public static void ResumeDrawing(Control c)
        {
            if (c != null && c.IsHandleCreated)
            {
                SendMessage(c.Handle, WM_SETREDRAW, (IntPtr)1, IntPtr.Zero);
                // 최종 한 번만 Invalidate
                c.Invalidate(true);
            }
        }
    }
}
