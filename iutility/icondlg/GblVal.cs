namespace icondlg
{
    /// <summary>
    /// What the symbol dialog hands back to the LISP function.
    /// </summary>
    public class GblVal
    {
        public static bool chkrepeatshowicondialog;
        /// <summary>The picked symbol's command; empty when the dialog was cancelled.</summary>
        public static string icondlgcommand = "";
        public static string ActiveMenuName = "";
    }
}
