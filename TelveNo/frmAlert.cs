/*
 * Builds a fixed dialog that lists drawing names; the buttons' DialogResult values close it, and
 * Enter and Esc press OK and Avbryt.
 */
using System.Windows.Forms;

namespace TelveNo
{
    /// <summary>
    /// Lists the project's drawings that are missing on disk or lie outside the project folder.
    /// OK goes on with the drawings that were found; Cancel stops the load.
    /// </summary>
    public class frmAlert : Form
    {
        private Label lblMessage;
        private ListBox lstDrawings;
        private Label lblQuestion;
        private Button btnOK;
        private Button btnCancel;

        /// <param name="drawingnames">The drawings' file names, separated by ','</param>
        public frmAlert(string drawingnames)
        {
            InitializeComponent();
            // A name that itself contains a comma ends up as two entries, and an empty string
            // gives one blank entry.
            lstDrawings.Items.AddRange(drawingnames.Split(','));
        }

        private void InitializeComponent()
        {
            lblMessage = new Label();
            lstDrawings = new ListBox();
            lblQuestion = new Label();
            btnOK = new Button();
            btnCancel = new Button();
            SuspendLayout();
            //
            //lblMessage
            //
            lblMessage.Location = new System.Drawing.Point(12, 9);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new System.Drawing.Size(360, 30);
            lblMessage.Text = "Följande ritningar saknas eller ligger inte i projektets katalog:";
            //
            //lstDrawings
            //
            lstDrawings.Location = new System.Drawing.Point(12, 42);
            lstDrawings.Name = "lstDrawings";
            lstDrawings.Size = new System.Drawing.Size(360, 160);
            //
            //lblQuestion
            //
            lblQuestion.Location = new System.Drawing.Point(12, 210);
            lblQuestion.Name = "lblQuestion";
            lblQuestion.Size = new System.Drawing.Size(360, 20);
            lblQuestion.Text = "Vill du fortsätta med de ritningar som finns?";
            //
            //btnOK
            //
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new System.Drawing.Point(216, 238);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(75, 23);
            btnOK.Text = "OK";
            //
            //btnCancel
            //
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(297, 238);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(75, 23);
            btnCancel.Text = "Avbryt";
            //
            //frmAlert
            //
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(384, 273);
            Controls.Add(lblMessage);
            Controls.Add(lstDrawings);
            Controls.Add(lblQuestion);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmAlert";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "IxdeRo Multiutskrift";
            TopMost = true;
            ResumeLayout(false);
        }
    }
}
