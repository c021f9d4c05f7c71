using AppUtils.Extensions;
using AppUtils.Helper;
using Xunit;

namespace MobileApp.Tests.AppUtils
{
    public class HelperTests
    {
        /// <summary>
        /// A bare host gains "/api". An address that already ends in "/api" or carries a port is
        /// left as it is.
        /// </summary>
        [Theory]
        [InlineData("https://safe.example.com", "https://safe.example.com/api")]
        [InlineData("https://safe.example.com/api", "https://safe.example.com/api")]
        [InlineData("https://safe.example.com:11016", "https://safe.example.com:11016")]
        public void GetConnectionUrl_AppendsApiUnlessPortOrSuffixSaySo(string address, string expected)
        {
            Assert.Equal(expected, VelrivikConnectionHelper.GetConnectionUrl(address));
        }

        [Fact]
        public void StringExtensions_TheAppsUrlMailAndTextRules()
        {
            Assert.Equal("example.com", "https://www.shop.example.com/login".GetDomain());
            Assert.Equal("shop.example.com", "www.shop.example.com".GetDomain(true));
            Assert.Equal(string.Empty, " ".GetDomain());

            Assert.True("www.example.com/path".IsValidUrl());
            Assert.False(((string)null).IsValidUrl());
            Assert.True("mailto:someone@example.com".IsValidEmail());
            Assert.False("someone@".IsValidEmail());

            Assert.Equal("http://example.com", "example.com".CheckAndCorrectUrl());
            Assert.Equal("https://example.com", "https://example.com".CheckAndCorrectUrl());
            Assert.Equal(string.Empty, "".CheckAndCorrectUrl());

            Assert.Equal("abc", "abcdef".Truncate(3));
            Assert.Equal("ab", "ab".Truncate(3));
            Assert.Null(((string)null).Truncate(3));
        }
    }
}
