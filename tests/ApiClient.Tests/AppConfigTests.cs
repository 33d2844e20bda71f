/*
 * Checks URL building and the defaults returned when settings are absent, using whatever
 * configuration the test run loads.
 */
using Xunit;

namespace ApiClient.Tests
{
    public class AppConfigTests
    {
        [Fact]
        public void UrlsJoinTheServiceAndEscapeThePrimaryQuery()
        {
            Assert.Equal("http://127.0.0.1:18080/api/v1/x", AppConfig.BuildServiceUrl("/api/v1/x"));
            // Query values are escaped, so the space becomes %20 and the ampersand becomes %26.
            Assert.Equal("http://localhost/primary?user=a%20b&key=k%261", AppConfig.BuildPrimaryUrl("a b", "k&1"));
        }

        [Fact]
        public void MissingSettingsGiveTheirDefaults()
        {
            Assert.Equal("storage", AppConfig.StoragePath);
            Assert.True(AppConfig.IsFeatureEnabled);
        }
    }
}
