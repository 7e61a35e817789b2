/*
 * Changes WinForms controls from any thread. Each public method checks InvokeRequired and, when it
 * is set, calls itself again through Control.Invoke with a delegate of the same signature, so the
 * work runs on the thread that owns the control. Invoke waits for that thread, so the caller
 * blocks until the update is done, and an exception raised there reaches the caller; the catch
 * blocks rethrow it unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace iutility
{
    /// <summary>
    /// Summary description for DelegateClass.
    /// </summary>
    class DelegateClass
    {
        /// <summary>
        /// Each delegate lists its method's parameters in the same order, because Invoke passes the
        /// object[] arguments by position.
        /// </summary>
        delegate void AddTextDelegate(Control ctrl, string displayString);
        delegate void EnableCtrlDelegate(Control ctrl, bool enableOrNot);
        delegate void EnableCtrlAndTextDelegate(Control ctrl, bool enableOrNot, string displayString);
        delegate void VisibleCtrlDelegate(Control ctrl, bool visibleOrNot, string displayStr);
        /// <summary>
        /// To add new text to control
        /// </summary>
        public void AddNewTextToControl(Control Ctrl, string DisplayString)
        {
            try
            {
                // An empty string sets nothing at all; null is not filtered here.
                if (DisplayString != "")
                {
                    if (Ctrl.InvokeRequired)
                    {
                        Ctrl.Invoke(new DelegateClass.AddTextDelegate(AddNewTextToControl), new object[] { Ctrl, DisplayString });
                    }
                    else
                    {
                        // Types are matched exactly, so a class derived from one of these controls
                        // fits no branch and is only refreshed. A ProgressBar reads the string as
                        // a number, so non-numeric text or a value outside Minimum to Maximum
                        // throws.
                        if (Ctrl.GetType() == typeof(Label))
                            ((Label)Ctrl).Text = DisplayString;
                        else if (Ctrl.GetType() == typeof(TextBox))
                            ((TextBox)Ctrl).Text = DisplayString;
                        else if (Ctrl.GetType() == typeof(CheckBox))
                            ((CheckBox)Ctrl).Text = DisplayString;
                        else if (Ctrl.GetType() == typeof(GroupBox))
                            ((GroupBox)Ctrl).Text = DisplayString;
                        else if (Ctrl.GetType() == typeof(Button))
                            ((Button)Ctrl).Text = DisplayString;
                        else if (Ctrl.GetType() == typeof(ProgressBar))
                            ((ProgressBar)Ctrl).Value = Convert.ToInt32(DisplayString);
                        else if (Ctrl.GetType() == typeof(ListBox))
                        {

                            if (DisplayString != "")
                            {
                                ((ListBox)Ctrl).Items.Add(DisplayString);
                                // Selecting the newest item scrolls the list so that the last
                                // added line stays in view.
                                if (((ListBox)Ctrl).Items.Count >= 1)
                                    ((ListBox)Ctrl).SelectedIndex = ((ListBox)Ctrl).Items.Count - 1;
                            }
                            else
                                ((ListBox)Ctrl).Items.Clear();
                        }
                        else if (Ctrl.GetType() == typeof(RichTextBox))
                        {
                            // Adds at the end, not at the caret or over the user's selection.
                            ((RichTextBox)Ctrl).Select(((RichTextBox)Ctrl).TextLength, 0);
                            // The first listed word found, ignoring case, picks the color: error,
                            // not, doesn't and exception give red; warning and succeeded give
                            // green; anything else gives black. "not" also matches inside words,
                            // so "another step succeeded" turns red.
                            if (DisplayString.ToLower().IndexOf("error") >= 0)
                            {
                                ((RichTextBox)Ctrl).SelectionColor = Color.Red;
                            }
                            else if (DisplayString.ToLower().IndexOf("not") >= 0)
                            {
                                ((RichTextBox)Ctrl).SelectionColor = Color.Red;
                            }
                            else if (DisplayString.ToLower().IndexOf("doesn't") >= 0)
                            {
                                ((RichTextBox)Ctrl).SelectionColor = Color.Red;
                            }
                            else if (DisplayString.ToLower().IndexOf("exception") >= 0)
                            {
                                ((RichTextBox)Ctrl).SelectionColor = Color.Red;
                            }
                            else if (DisplayString.ToLower().IndexOf("warning") >= 0)
                            {
                                ((RichTextBox)Ctrl).SelectionColor = Color.Green;
                            }
                            else if (DisplayString.ToLower().IndexOf("succeeded") >= 0)
                            {
                                ((RichTextBox)Ctrl).SelectionColor = Color.Green;
                            }
                            else
                            {
                                ((RichTextBox)Ctrl).SelectionColor = Color.Black;
                            }
                            ((RichTextBox)Ctrl).SelectedText = Environment.NewLine + DateTime.Now.ToString("dd-MMM-yyyy hh:mm:ss tt") + " - " + DisplayString;
                            ((RichTextBox)Ctrl).ScrollToCaret();
                            ((RichTextBox)Ctrl).Refresh();
                        }
                        // Refresh repaints at once instead of waiting for the message loop to
                        // handle the invalidation.
                        Ctrl.Refresh();
                    }
                }
            }
            catch (Exception)
            {
                // A bare throw rethrows with the original stack trace.
                throw;
            }
        }

        public void EnableControl(Control Ctrl, bool EnableOrNot)
        {
            try
            {
                if (Ctrl.InvokeRequired)
                {
                    // Invoke blocks until the owning thread runs the call, so calling this from a
                    // thread that the UI thread is waiting on deadlocks.
                    Ctrl.Invoke(new DelegateClass.EnableCtrlDelegate(EnableControl), new object[] { Ctrl, EnableOrNot });
                }
                else
                {
                    Ctrl.Enabled = EnableOrNot;
                    Ctrl.Refresh();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Enabled and Text change in one call on the owning thread.
        /// </summary>
        public void EnableControlAndText(Control Ctrl, bool EnableOrNot, string DispStr)
        {
            try
            {
                if (Ctrl.InvokeRequired)
                {
                    Ctrl.Invoke(new DelegateClass.EnableCtrlAndTextDelegate(EnableControlAndText), new object[] { Ctrl, EnableOrNot, DispStr });
                }
                else
                {
                    Ctrl.Enabled = EnableOrNot;
                    Ctrl.Text = DispStr;
                    Ctrl.Refresh();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike AddNewTextToControl, this writes Text even when it is empty, so passing "" clears
        /// the caption.
        /// </summary>
        public void VisibleControl(Control Ctrl, bool VisibleOrNot, string DisplayString)
        {
            try
            {
                if (Ctrl.InvokeRequired)
                {
                    Ctrl.Invoke(new DelegateClass.VisibleCtrlDelegate(VisibleControl), new object[] { Ctrl, VisibleOrNot, DisplayString });
                }
                else
                {
                    Ctrl.Visible = VisibleOrNot;
                    Ctrl.Text = DisplayString;
                    Ctrl.Refresh();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
