/*
 * Five benchmark rating levels, ordered from worst to best.
 */
namespace AlleRo.Benchmark.Enums
{
    public enum BenchmarkScore
    {
        /// <summary>
        /// Implicit values run 0 through 4, so higher means better.
        /// </summary>
        BenchmarkScoreVeryBad,
        BenchmarkScoreBad,
        BenchmarkScoreMedium,
        BenchmarkScoreGood,
        BenchmarkScoreVeryGood
    }
}
