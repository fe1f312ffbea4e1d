/*
 * Shows one message window at a time, each on its own background thread with its own message loop,
 * so the window stays responsive whatever the calling thread does. Show takes the static lock and
 * closes any box still open through Kill. It then resets Killed, builds the new box on a fresh
 * thread, waits for the box to exist and have a handle, and marshals a restore-and-activate onto
 * that thread. Killed is set when a box is closed by Kill or by its Cancel button and reset by
 * each Show, so other code can wait on it to learn the box went away.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Lantedor.UnitCertificationTool.Utils.Logging;


namespace Lantedor.UnitCertificationTool.CertificationTestEngine.Common
{
    /// <summary>
    /// Message box that bring to front and cancel any other instance.
    /// Execution is paused until pop up is closed by user with cancel or manually.
    /// </summary>
    public partial class ClosableMessagebox : Form
    {
        /// <summary>
        /// Serializes Show and Kill; the monitor is reentrant, so Kill taking it again inside Show
        /// on the same thread does not block.
        /// </summary>
        private static readonly object StaticLock;
        /// <summary>
        /// Starts unsignalled; it is set when the current box is closed through Kill or Cancel and
        /// reset at the start of each Show.
        /// </summary>
        public static ManualResetEvent Killed { get; set; }

        private ClosableMessagebox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The box and thread from the latest Show; Kill reads both to decide whether anything is
        /// still open.
        /// </summary>
        private static ClosableMessagebox CurrentMessageBox { get; set; }
        private static Thread CurrentThread { get; set; }

        static ClosableMessagebox()
        {
            StaticLock = new object();
            Killed = new ManualResetEvent(false);            
        }


        public static void Show(string title, string message, string cancelBtnText = null)
        {
            lock (StaticLock)
            {
                Kill();
                // Reset after Kill so the signal Kill just set for the old box is not taken as
                // belonging to the new one.
                Killed.Reset();

                CreateMessageBox(title, message, cancelBtnText);
                BringToFront(CurrentMessageBox);
            }
        }


        private static void CreateMessageBox(string title, string message, string cancelBtnText = null)
        {
            using (ManualResetEventSlim instanceCreated = new ManualResetEventSlim(false))
            {
                // The form is built and run on this thread so its handle and message loop belong
                // to it; calls from other threads reach it through Invoke.
                CurrentThread = new Thread(() =>
                {
                    try
                    {
                        if (cancelBtnText == null)
                        {
                            CurrentMessageBox = new ClosableMessagebox
                            {
                                Text = title,
                                EventMessage = { Text = message },
                            };
                        }
                        else
                        {
                            CurrentMessageBox = new ClosableMessagebox
                            {
                                Text = title,
                                EventMessage = { Text = message },
                                BtnCancel = { Text = cancelBtnText }
                            };
                        }
                        // Signalled once the object exists, before its handle is created, so the
                        // caller can read CurrentMessageBox; the handle is awaited separately.
                        instanceCreated.Set();

                        CurrentMessageBox.CenterToScreen();
                        // Blocks this thread until the form closes, then the thread ends, which is
                        // what Kill checks through IsAlive.
                        Application.Run(CurrentMessageBox);
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged and not rethrown; an unhandled exception on this
                        // thread would end the process.
                        GlobalLogger.LogToFile(ex);
                    }
                });
                CurrentThread.Name = "ClosableMessageBox";
                // Background, so an open box does not keep the process alive at exit.
                CurrentThread.IsBackground = true;
                CurrentThread.Start();


                // If the constructor has not run within five seconds, for example because it threw
                // and the exception was only logged, the caller gets a TimeoutException.
                if (!instanceCreated.WaitHandle.WaitOne(5000))
                {
                    throw new TimeoutException("Failed to instanciate the MessageBox");
                }

                // Polls up to 5 times at 100 ms, about half a second, because the Invoke in
                // BringToFront needs a created handle.
                WaitUntilHandleIsCreated(CurrentMessageBox, 5, 100);
            }
        }


        public static void BringToFront(Form form)
        {
            // Invoke blocks until the form's own thread has run the action.
            form.Invoke(new Action(() =>
            {
                if (form.WindowState == FormWindowState.Minimized)
                {
                    form.WindowState = FormWindowState.Normal;
                }
                form.Activate();
            }));
        }


        public static void WaitUntilHandleIsCreated(Form form, int retries, int sleep)
        {
            // Waits at most retries times sleep milliseconds; with retries 0 it throws at once.
            for (int i = 0; i < retries; i++)
            {
                if (CurrentMessageBox.IsHandleCreated)
                {
                    return;
                }
                Thread.Sleep(sleep);
            }
            throw new TimeoutException("Failed to create the Handle");
        }


        public static void Kill()
        {
            lock (StaticLock)
            {
                // Nothing to close when no box was shown yet or its thread already returned from
                // Application.Run.
                if (CurrentThread != null && CurrentThread.IsAlive)
                {
                    if (CurrentMessageBox != null && !CurrentMessageBox.IsDisposed)
                    {
                        // Set before closing, so waiters are released even if the Invoke below
                        // throws ObjectDisposedException.
                        Killed.Set();
                        try
                        {
                            // Close must run on the box's own thread; Invoke waits for it while
                            // this thread still holds the lock.
                            CurrentMessageBox.Invoke(new Action(() =>
                            {
                                CurrentMessageBox.Close();
                            }));
                        }
                        catch (ObjectDisposedException)
                        {                            
                            // The form was disposed between the check and the Invoke, so there is
                            // nothing left to close.
                            return;
                        }
                    }
                }
            }
        }


        private void BtnCancelClick(object sender, EventArgs e)
        {
            // Closes this box without the static lock: a thread inside Show or Kill holds it while it waits on this UI thread.
            Killed.Set();
            // Closing ends Application.Run on the box's thread, which lets that thread finish.
            Close();
        }

        private void ClosableMessagebox_Resize(object sender, EventArgs e)
        {
            // Keeps the message wrap width 25 pixels less than the form width; the height limit
            // stays as set, 0 in the designer, which means no limit.
            EventMessage.MaximumSize = new System.Drawing.Size(Width - 25, EventMessage.MaximumSize.Height);
        }
    }
}
