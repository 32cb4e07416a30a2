/*
 * Checks that both builds of the primitives count from one, return nothing for zero and reject
 * negatives. One build is the default reference and the other is loaded under the aplclasses6
 * alias. Calls through the bridge report other APL errors as ExternalException carrying their
 * number.
 */
extern alias aplclasses6;
using System;
using Xunit;

public class IndexGenTests
{
    [Fact]
    public void IndexGenCountsFromOneInBothBuilds()
    {
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, new APLClasses.Primitives().IndexGen(5));
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, new aplclasses6::APLClasses.Primitives().IndexGen(5));
        Assert.Empty(new APLClasses.Primitives().IndexGen(0));
        Assert.Empty(new aplclasses6::APLClasses.Primitives().IndexGen(0));
    }

    [Fact]
    public void NegativeIndexGenThrows()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => new APLClasses.Primitives().IndexGen(-1));
        Assert.Throws<ArgumentOutOfRangeException>(() => new aplclasses6::APLClasses.Primitives().IndexGen(-1));
    }

    [Fact]
    public void OtherAplErrorsThrowWithTheirNumber()
    {
        // The bridge loads APLClasses.Primitives from the aplclasses1 build, located through this
        // test assembly.
        var bridge = new Telsalin.ToTelsalin(typeof(IndexGenTests).Assembly, "aplclasses1", "APLClasses.Primitives", 1, null, null, null);
        Assert.Equal(6, Assert.Throws<System.Runtime.InteropServices.ExternalException>(() => bridge.Call("NoSuch", null, 0, null, null)).ErrorCode);
        // A known function called with 3 returns null through the bridge here instead of throwing.
        Assert.Null(bridge.Call("IndexGen", null, 0, 3, null));
    }
}
