using System.Linq;
using Xunit;

public class GameEngineTests
{
    [Fact]
    public void FibNthGivesTheFibonacciSequence()
    {
        // FibNth starts from 1 and 2 rather than 1 and 1, so index 6 gives 13.
        Assert.Equal(new[] { 1, 2, 3, 5, 8, 13 }, new[] { 1, 2, 3, 4, 5, 6 }.Select(GameEngine.FibNth).ToArray());
    }

    [Fact]
    public void BigNumbersGetTheirSuffix()
    {
        Assert.Equal("2M", GameEngine.bigNumToString(2e6));
        Assert.Equal("2T", GameEngine.bigNumToString(2e12));
        // The float overload must give the same suffix as the double one.
        Assert.Equal("2T", GameEngine.bigNumToString(2e12f));
    }
}
