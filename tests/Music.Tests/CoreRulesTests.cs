/*
 * Unit tests for two core helpers: a fixed-capacity stack that drops its oldest entry when full,
 * and a JSON converter that reads a long from a string or a number and writes it as a string.
 */
using System.Text.Json;
using Music;
using Xunit;

namespace Music.Tests;

public class CoreRulesTests
{
    [Fact]
    public void CircularStackOverwritesOldestAndPopsNewestFirst()
    {
        var stack = new CircularStack<string>(3);
        foreach (var s in new[] { "a", "b", "c", "d" })
        {
            stack.Push(s);
        }

        var popped = new List<string>();
        stack.TryPop(5, popped);

        // With capacity 3, pushing a, b, c, d drops "a". Asking for 5 pops only the 3 left, newest
        // first.
        Assert.Equal(new[] { "d", "c", "b" }, popped);
        Assert.False(stack.TryPop(out _));
        Assert.Throws<ArgumentNullException>(() => stack.Push(null!));
    }

    [Fact]
    public void LongConverterReadsStringsAndNumbersAndWritesStrings()
    {
        var options = new JsonSerializerOptions { Converters = { new LongToStringJsonConverter() } };

        Assert.Equal(42L, JsonSerializer.Deserialize<long>("\"42\"", options));
        Assert.Equal(7L, JsonSerializer.Deserialize<long>("7", options));
        Assert.Equal("\"9\"", JsonSerializer.Serialize(9L, options));
        // A string that is not wholly digits fails to convert.
        Assert.ThrowsAny<Exception>(() => JsonSerializer.Deserialize<long>("\"12ab\"", options));
    }
}
