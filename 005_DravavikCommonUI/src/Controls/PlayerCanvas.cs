/*
 * A double-buffered WinForms panel that can switch its own repainting off and on by sending
 * WM_SETREDRAW to its window handle. ResumeDrawing does nothing unless SuspendDrawing ran first.
 */
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Dravavik.Common.UI.Controls
{
    public class PlayerCanvas : Panel
    {
        private bool IsSuspended = false;
        /// <summary>
        /// Message id for WM_SETREDRAW; a false wParam stops redrawing and a true one allows it
        /// again.
        /// </summary>
        private const int WM_SETREDRAW = 11;

        [DllImport("user32.dll")]
        public static extern int SendMessage(nint hWnd, int wMsg, bool wParam, int lParam);

        private Subject<bool> stream = new Subject<bool>();

        public PlayerCanvas()
        {
            this.DoubleBuffered = true;
        }

        public Task<nint> GetHandle()
        {
            return Task.FromResult(this.Handle);
        }

        public void SuspendDrawing()
        {
            SendMessage(Handle, WM_SETREDRAW, false, 0);
            IsSuspended = true;
        }

        public void ResumeDrawing()
        {
            if (IsSuspended)
            {
                // The resume steps are queued to the control's UI thread, so the caller returns
                // before they run.
                this.BeginInvoke(() =>
                {

                    this.Visible = true;
                    SendMessage(Handle, WM_SETREDRAW, true, 0);
                    // Forces a full repaint, because nothing was drawn while redraw was off.
                    this.Refresh();
                    IsSuspended = false;
                });
            }
        }
    }
}
