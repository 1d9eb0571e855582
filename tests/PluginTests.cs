/*
 * Checks that the two optional-plug-in flags follow the loader's plug-in list each time the
 * component starts, and go false once the list is cleared.
 */
using Packer;
using UnityEngine;
using Xunit;

namespace MapGenerator.Tests
{
    public class PluginTests : SceneTest
    {
        [Fact]
        public void StartSeesTheOptionalPluginsTheLoaderFound()
        {
            StartPlugin("VIP.TommySoucy.H3MP", MapGeneratorPlugin.SupplyRaidGUID);
            Assert.True(MapGeneratorPlugin.H3MP);
            Assert.True(MapGeneratorPlugin.SupplyRaid);

            // The reset and cleared list make the second component start with nothing found.
            EngineLoop.Reset();
            BepInEx.Bootstrap.Chainloader.PluginInfos.Clear();
            StartPlugin();
            Assert.False(MapGeneratorPlugin.H3MP);
            Assert.False(MapGeneratorPlugin.SupplyRaid);
        }
    }
}
