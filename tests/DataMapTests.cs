using iutility;
using Xunit;

public class DataMapTests
{
    [Fact]
    public void Placeholder()
    {
        DataMap dm = new DataMap();
        dm["A"] = "1";
        Assert.Equal(1, dm.GetIntParam("A"));
    }
}
