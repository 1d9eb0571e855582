using System.Linq;
using MapGenerator.Example;
using UnityEngine;
using Xunit;

namespace MapGenerator.Tests
{
    public class StartTests : SceneTest
    {
        [Fact]
        public void StartGeneratesAMapAndPrintsItTheSameForOneSeed()
        {
            scene = Program.Run(7);
            Assert.NotNull(scene);
            string first = Program.Describe(scene);
            MG_Manager m = scene.manager;
            float edge = MG_Manager.profile.mapSize - m.generationBuffer;

            Assert.NotEmpty(scene.terrainManager.chunks);
            Assert.True(m.parentEnviroment.childCount > 0 && m.parentExteriorProps.childCount > 0 && m.generatedStructures.Count > 0);
            foreach (Transform prop in m.generatedObjects.Where(o => o.transform.parent == m.parentEnviroment).Select(o => o.transform))
            {
                Assert.InRange(prop.position.x, -edge, edge);
                Assert.Equal(m.PhysicsCast(prop.position).y, prop.position.y, 3);
            }
            // The hub's point, then one per section.
            Assert.Equal(MG_Manager.sections.Length + 1, scene.supplyRaid.supplyPoints.Length);
            Assert.NotNull(scene.surface.navMeshData);
            Assert.True(scene.menu.gamemodePostGenerate[(int)GamemodeEnum.SupplyRaid].activeSelf);
            Assert.True(scene.menu.postGenerate[0].activeSelf);
            Assert.False(scene.menu.gameObject.activeSelf);

            EngineLoop.Reset();
            Assert.Equal(first, Program.Describe(Program.Run(7)));
            EngineLoop.Reset();
            Assert.NotEqual(first, Program.Describe(Program.Run(8)));
        }
    }
}
