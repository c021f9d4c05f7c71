using System;
using System.Collections.Generic;
using System.Linq;
using AlleRo;
using Xunit;

namespace MobileApp.Tests.AlleRo
{
    public class ExtensionsTests
    {
        [Fact]
        public void CorrectDateTimeKind_TakesUnspecifiedAsUtcAndConvertsLocal()
        {
            var unspecified = new DateTime(2020, 1, 1, 12, 0, 0, DateTimeKind.Unspecified);
            var local = new DateTime(2020, 1, 1, 12, 0, 0, DateTimeKind.Local);

            var fromUnspecified = unspecified.CorrectDateTimeKind();
            Assert.Equal(DateTimeKind.Utc, fromUnspecified.Kind);
            // Unspecified is relabelled as UTC, not shifted: the ticks stay the same.
            Assert.Equal(unspecified.Ticks, fromUnspecified.Ticks);
            Assert.Equal(local.ToUniversalTime(), local.CorrectDateTimeKind());
            Assert.Null(((DateTime?)null).CorrectDateTimeKind());
        }

        [Fact]
        public void BuildListPartially_CallsPerChunkAndSkipsNullResults()
        {
            var chunks = new List<int>();
            // Five items in chunks of two give calls with 2, 2 and 1 items.
            var result = Enumerable.Range(1, 5).BuildListPartially<int, string>(part =>
            {
                chunks.Add(part.Count);
                // The chunk holding 5 returns null, so its item is left out of the result rather
                // than failing the build.
                return part.Contains(5) ? null : part.Select(x => x.ToString()).ToList();
            }, 2);

            Assert.Equal(new[] { 2, 2, 1 }, chunks);
            Assert.Equal(new[] { "1", "2", "3", "4" }, result);
        }

        [Fact]
        public void GetMatchingItems_UsesTheComparer()
        {
            var comparer = FunctionEqualityComparerFactory.Create<string>((x, y) => string.Equals(x, y, StringComparison.OrdinalIgnoreCase), x => x.ToUpperInvariant().GetHashCode());
            var list = new List<string> { "Cert", "other", "CERT" };

            // The matches keep the list's order and their own spelling, not the spelling of the
            // searched value.
            Assert.Equal(new[] { "Cert", "CERT" }, list.GetMatchingItems("cert", comparer));
        }
    }
}
