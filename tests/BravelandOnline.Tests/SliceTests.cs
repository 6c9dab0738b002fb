/*
 * Checks that a Slice views its array rather than copying it: (1, 3) covers b, c and d, indexes
 * from its own offset, writes through to the array, rejects subslices past its end and cannot
 * grow.
 */
using System;
using Xunit;

public class SliceTests
{
    [Fact]
    public void SubsliceViewsTheSameStorageFromItsOffsetAndChecksBounds()
    {
        var storage = new[] { "a", "b", "c", "d", "e" };
        var slice = new Slice<string>(storage, 1, 3);
        var sub = slice.Subslice(1);

        Assert.Equal(new[] { "c", "d" }, sub);
        Assert.Equal(1, slice.IndexOf("c"));
        Assert.Equal(-1, slice.IndexOf("e"));
        sub[0] = "x";
        Assert.Equal("x", storage[2]);
        Assert.Throws<IndexOutOfRangeException>(() => slice.Subslice(4));
        Assert.Throws<NotSupportedException>(() => slice.Add("z"));
    }
}
