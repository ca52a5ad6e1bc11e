using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Closes a modal form from a background thread: waits until a form of type T is open,
    /// runs <c>onShown</c> on the form's thread (to read or fill it), then closes it with the given result.
    /// </summary>
    public static class FormCloser
    {
        public static Thread Start<T>(Action<T> onShown, DialogResult result, int timeoutMs = 20000) where T : Form
        {
            Thread t = new Thread(() =>
            {
                Stopwatch sw = Stopwatch.StartNew();
                while (sw.ElapsedMilliseconds < timeoutMs)
                {
                    T form = null;
                    try
                    {
                        foreach (Form f in Application.OpenForms)
                            if (f is T && f.IsHandleCreated && f.Visible) form = (T)f;
                    }
                    catch (InvalidOperationException) { }   // the collection changed while read
                    if (form != null)
                    {
                        form.Invoke((MethodInvoker)(() =>
                        {
                            try { onShown(form); }
                            finally { form.DialogResult = result; form.Close(); }
                        }));
                        return;
                    }
                    Thread.Sleep(50);
                }
            });
            t.IsBackground = true;
            t.Start();
            return t;
        }

        public static T Find<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T) return (T)c;
                T inner = Find<T>(c);
                if (inner != null) return inner;
            }
            return null;
        }
    }
}
