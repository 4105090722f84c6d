using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Extensions.Primitives;

if (args.Length == 0)
{
    Console.Error.WriteLine("Usage: dotnet run --project 001_MicrosoftExtensionsPrimitives/example -- WORD [WORD ...]");
    return 1;
}

// Every word becomes a segment of the one joined string.
string text = string.Join(' ', args);
var segments = new List<StringSegment>();
int start = 0;
foreach (string word in args)
{
    segments.Add(new StringSegment(text, start, word.Length));
    start += word.Length + 1;
}

segments.Sort(StringSegmentComparer.OrdinalIgnoreCase);
foreach (StringSegment segment in segments)
{
    Console.WriteLine($"{segment.Value} (start {segment.StartIndex})");
}

// Each change asks the producer for a fresh composite of two fresh sources, before the consumer
// runs; the consumer reports on the pair that was watched until then.
CancellationTokenSource[] sources = [], watched = [];
IChangeToken Produce()
{
    watched = sources;
    sources = [new CancellationTokenSource(), new CancellationTokenSource()];
    return new CompositeChangeToken([new CancellationChangeToken(sources[0].Token), new CancellationChangeToken(sources[1].Token)]);
}

using IDisposable watch = ChangeToken.OnChange(
    Produce,
    (int count) => Console.WriteLine($"Change notified: source {Array.FindIndex(watched, s => s.IsCancellationRequested) + 1} of {count} was cancelled"),
    2);
sources[1].Cancel();
return 0;
