namespace Microsoft.Extensions.Primitives;

/// <summary>
/// A part of a <see cref="string"/>: its buffer, the index the part starts at and its length.
/// </summary>
public readonly struct StringSegment
{
    private readonly string? _buffer;

    /// <summary>
    /// Initializes a new instance of <see cref="StringSegment"/>.
    /// </summary>
    /// <param name="buffer">The original <see cref="string"/> that holds the segment.</param>
    /// <param name="startIndex">The offset of the segment within the <paramref name="buffer"/>.</param>
    /// <param name="length">The length of the segment.</param>
    public StringSegment(string? buffer, int startIndex, int length)
    {
        _buffer = buffer;
        StartIndex = startIndex;
        Length = length;
    }

    /// <summary>
    /// Gets the offset within the buffer for this <see cref="StringSegment"/>.
    /// </summary>
    public int StartIndex { get; }

    /// <summary>
    /// Gets the length of this <see cref="StringSegment"/>.
    /// </summary>
    public int Length { get; }

    /// <summary>
    /// Gets the text of this segment, or <see langword="null"/> where there is no buffer.
    /// </summary>
    public string? Value => _buffer?.Substring(StartIndex, Length);
}
