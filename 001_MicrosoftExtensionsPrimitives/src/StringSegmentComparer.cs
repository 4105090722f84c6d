using System;
using System.Collections.Generic;

namespace Microsoft.Extensions.Primitives;

/// <summary>
/// Provides mechanisms for comparing <see cref="StringSegment"/> instances.
/// </summary>
public partial class StringSegmentComparer : IComparer<StringSegment>
{
    private readonly StringComparer _comparer;

    /// <summary>
    /// Initializes a new instance of <see cref="StringSegmentComparer"/>.
    /// </summary>
    /// <param name="comparer">The underlying <see cref="StringComparer"/>.</param>
    public StringSegmentComparer(StringComparer comparer)
    {
        // No null check is made here; a null comparer would only fail when it is first used.
        _comparer = comparer;
    }

    /// <summary>
    /// Gets a <see cref="StringSegmentComparer"/> based on <see cref="StringComparer.Ordinal"/>.
    /// </summary>
    public static StringSegmentComparer Ordinal { get; } = new StringSegmentComparer(StringComparer.Ordinal);

    /// <summary>
    /// Gets a <see cref="StringSegmentComparer"/> based on <see cref="StringComparer.OrdinalIgnoreCase"/>.
    /// </summary>
    public static StringSegmentComparer OrdinalIgnoreCase { get; } = new StringSegmentComparer(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Gets a <see cref="StringSegmentComparer"/> based on <see cref="StringComparer.CurrentCulture"/>.
    /// </summary>
    public static StringSegmentComparer CurrentCulture { get; } = new StringSegmentComparer(StringComparer.CurrentCulture);

    /// <summary>
    /// Gets a <see cref="StringSegmentComparer"/> based on <see cref="StringComparer.CurrentCultureIgnoreCase"/>.
    /// </summary>
    public static StringSegmentComparer CurrentCultureIgnoreCase { get; } = new StringSegmentComparer(StringComparer.CurrentCultureIgnoreCase);

    /// <summary>
    /// Gets a <see cref="StringSegmentComparer"/> based on <see cref="StringComparer.InvariantCulture"/>.
    /// </summary>
    public static StringSegmentComparer InvariantCulture { get; } = new StringSegmentComparer(StringComparer.InvariantCulture);

    /// <summary>
    /// Gets a <see cref="StringSegmentComparer"/> based on <see cref="StringComparer.InvariantCultureIgnoreCase"/>.
    /// </summary>
    public static StringSegmentComparer InvariantCultureIgnoreCase { get; } = new StringSegmentComparer(StringComparer.InvariantCultureIgnoreCase);

    /// <summary>
    /// Compares the text of two segments with the underlying <see cref="StringComparer"/>; where
    /// that finds them equal, <see cref="LengthStartCompare"/> decides.
    /// </summary>
    /// <param name="x">The first segment.</param>
    /// <param name="y">The second segment.</param>
    /// <returns>Less than zero where <paramref name="x"/> sorts first, zero where both are the same, more than zero otherwise.</returns>
    public int Compare(StringSegment x, StringSegment y)
    {
        int result = _comparer.Compare(x.Value, y.Value);
        return result != 0 ? result : LengthStartCompare(x, y);
    }

    /// <summary>
    /// Tie-breaker ordering, first by Length and then by StartIndex, giving -1, 0 or 1. For
    /// example, lengths 3 and 5 give -1 without examining start indexes; equal lengths with starts
    /// 2 and 7 also give -1.
    /// </summary>
    private static int LengthStartCompare(in StringSegment left, in StringSegment right)
    {
        if (left.Length != right.Length)
        {
            return left.Length < right.Length ? -1 : 1;
        }
        if (left.StartIndex != right.StartIndex)
        {
            return left.StartIndex < right.StartIndex ? -1 : 1;
        }
        return 0;
    }
}
