/*
 * Plain settings bag describing one plot job, passed to ICADApplication.Plot; it holds values only
 * and has no behaviour.
 */
namespace iutility.CADBL{
    public class IxdeRoLayout{
        public string CanonicalMediaName{ get; set; }
        public bool TeleRegProject { get; set; }
        public string BLANKETTYPListSelectedValue { get; set; }
        /// <summary>
        /// PlotRotation is a plain int with no range enforced here.
        /// </summary>
        public int PlotRotation { get; set; }
        public bool PlotWithPlotStyles { get; set; }
        public bool CenterPlot { get; set; }
        public bool ChoosePaperSizeAsDrawing { get; set; }
        public string PaperArea { get; set; }
        public string PaperSize { get; set; }
        public string PlotConfig { get; set; }
        public string PlotDevice { get; set; }
        public string PlotStyle { get; set; }
        public bool FitToScale { get; set; }
        public bool UseStandardScale { get; set; }
        public string PlotScale { get; set; }
        /// <summary>
        /// Numerator and Denominator are stored as given with no check, so an unset pair stays 0
        /// and 0.
        /// </summary>
        public double Numerator { get; set; }
        public double Denominator { get; set; }
        public bool PlotFile { get; set; }
        /// <summary>
        /// Unset string properties such as PlotToFolder stay null, and unset flags stay false.
        /// </summary>
        public string PlotToFolder { get; set; }
        public bool StrukturForFilnamnIsChecked { get; set; }
        public bool StrukturForFilnamnIsEnabled { get; set; }
        public bool PlotDateTime { get; set; }
    }
}
