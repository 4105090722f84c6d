/*
 * Checks StringSegmentComparer: ordinal and ordinal-ignore-case give opposite orders, and segments
 * whose text the wrapped comparer calls equal are ordered by length, then by start index.
 */
using System;
using System.Globalization;
using Xunit;

namespace Microsoft.Extensions.Primitives.Tests;

public class StringSegmentComparerTests
{
    [Fact]
    public void OrdinalAndOrdinalIgnoreCaseSortDifferently()
    {
        const string text = "aB";
        var a = new StringSegment(text, 0, 1);
        var b = new StringSegment(text, 1, 1);

        // 'a' is 0x61 and 'B' is 0x42, so ordinal puts a after B, while ignoring case puts a
        // before B.
        Assert.True(StringSegmentComparer.Ordinal.Compare(a, b) > 0);
        Assert.True(StringSegmentComparer.OrdinalIgnoreCase.Compare(a, b) < 0);
    }

    [Fact]
    public void EqualTextIsOrderedByLengthThenStartIndex()
    {
        var comparer = new StringSegmentComparer(StringComparer.Create(CultureInfo.InvariantCulture, CompareOptions.IgnoreSymbols));
        const string text = "ab a-b ab";
        var shortFirst = new StringSegment(text, 0, 2);
        var longer = new StringSegment(text, 3, 3);
        var shortLast = new StringSegment(text, 7, 2);

        // IgnoreSymbols makes "ab" equal "a-b", so the shorter segment sorts first; the two "ab"
        // segments tie on length and order by start, 0 before 7.
        Assert.Equal(-1, comparer.Compare(shortFirst, longer));
        Assert.Equal(1, comparer.Compare(longer, shortLast));
        Assert.Equal(-1, comparer.Compare(shortFirst, shortLast));
        Assert.Equal(0, comparer.Compare(shortLast, shortLast));
    }
}
