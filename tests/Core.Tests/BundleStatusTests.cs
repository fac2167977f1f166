/*
 * Serialises a Bundle with Json.NET once for each BundleAvailableStatus value and checks that the
 * status and progress come back unchanged.
 */
using System;
using DalraRex;
using Newtonsoft.Json;
using Xunit;

namespace Core.Tests
{
    public class BundleStatusTests
    {
        [Fact]
        public void EveryStatusSurvivesARoundTrip()
        {
            // Enum.GetValues includes any status added later, so each new value is checked without
            // editing the test.
            foreach (BundleAvailableStatus status in Enum.GetValues(typeof(BundleAvailableStatus)))
            {
                var bundle = new Bundle { Id = "b1", DownloadStatus = new BundleDownloadStatus { Available = status, Progress = 5 } };
                var json = JsonConvert.SerializeObject(bundle);
                var back = JsonConvert.DeserializeObject<Bundle>(json);
                Assert.Equal(status, back.DownloadStatus.Available);
                Assert.Equal(5, back.DownloadStatus.Progress);
            }
        }
    }
}
