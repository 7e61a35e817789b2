using TelveNo;
using Xunit;

// E4/E6: the settings page's configuration is the one shared instance; a run plots a copy of it.
public class PlotConfigurationTests
{
    [Fact]
    public void CloneForARunLeavesTheSharedInstance()
    {
        IxdeRoPlotConfiguration shared = IxdeRoPlotConfiguration.getInstance(false);
        shared.SelectedPaperArea = new PaperArea { DisplayName = "Modell" };
        IxdeRoPlotConfiguration run = (IxdeRoPlotConfiguration)shared.Clone();
        Assert.NotSame(shared, run);
        Assert.Same(shared, IxdeRoPlotConfiguration.getInstance(false));
    }
}
