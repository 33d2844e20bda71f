using System.IO;
using Xunit;

namespace ApiClient.Tests
{
    public class UpdateCheckerTests
    {
        // The feed is read from the UpdateUrl setting of App.config; ApiClient.exe is 1.0.0. The
        // result carries 'newer' in HasUpdate and 'mandatory' in ForceUpdate.
        [Theory]
        [InlineData("\"latest_version\":\"1.2.0\"", true, false)]
        [InlineData("\"latest_version\":\"1.0.0.0\",\"mandatory\":true", false, true)]
        public void FeedOfferingAnUpdateIsReported(string fields, bool hasUpdate, bool mandatory)
        {
            File.WriteAllText("update-feed.json", "{\"ok\":true,\"download_url\":\"http://127.0.0.1/a\"," + fields + "}");
            WordColoringRuleData update = UpdateChecker.Instance.CheckForUpdate();
            Assert.Equal(new[] { hasUpdate, mandatory }, new[] { update.HasUpdate, update.ForceUpdate });
        }

        [Fact]
        public void FeedWithoutANewerVersionGivesNothing()
        {
            File.WriteAllText("update-feed.json", "{\"ok\":true,\"download_url\":\"http://127.0.0.1/a\",\"latest_version\":\"1.0.0.0\"}");
            Assert.Null(UpdateChecker.Instance.CheckForUpdate());
        }
    }
}
