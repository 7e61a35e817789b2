using System.Linq;
using System.Windows.Forms;
using TelveNo;
using Xunit;

// E2: the alert on a project's missing drawings, shown modally under Xvfb and answered from a
// Timer on the test's thread, as the wizard's btnOpen_Click shows it.
public class FrmAlertTests
{
    // Shows the alert on the comma-joined names, reads the listed drawings and presses the button.
    private static DialogResult Answer(string drawingnames, string button, out string[] listed)
    {
        string[] shown = null;
        using (frmAlert frm = new frmAlert(drawingnames))
        using (Timer timer = new Timer { Interval = 100 })
        {
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                shown = ((ListBox)frm.Controls.Find("lstDrawings", true)[0]).Items.Cast<string>().ToArray();
                ((Button)frm.Controls.Find(button, true)[0]).PerformClick();
            };
            timer.Start();
            DialogResult result = frm.ShowDialog();
            listed = shown;
            return result;
        }
    }

    [Fact]
    public void ListsMissingDrawings_OkGoesOn_CancelStops()
    {
        string[] listed;
        Assert.Equal(DialogResult.OK, Answer("A1.dwg,A2.dwg", "btnOK", out listed));
        Assert.Equal(new[] { "A1.dwg", "A2.dwg" }, listed);
        Assert.Equal(DialogResult.Cancel, Answer("B7.dwg", "btnCancel", out listed));
        Assert.Equal(new[] { "B7.dwg" }, listed);
    }
}
