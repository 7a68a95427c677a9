using Xunit;

namespace CWSkate.Tests
{
    public class StartTests
    {
        // Job 1 through the host: loaded as BepInEx loads it, the plug-in says so and its manager
        // puts the skate controller on the local player.
        [Fact]
        public void HostLoadsPluginAndManagerAttachesController()
        {
            string output = HostRun.Run("wait 0.5\nstate\n");
            Assert.Contains("CW Skate 1.0.0 loaded. Press B to ride, F8 for settings.", output);
            Assert.Contains("SkateController", HostRun.LastState(output));
        }
    }
}
