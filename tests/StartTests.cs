/*
 * Runs the example's whole start with a seed and checks that it finishes a map whose printed
 * description repeats for that seed and differs for another.
 */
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
            Assert.True(scene.manager.mapGenerated);
            string first = Program.Describe(scene);

            // Each run starts again from an empty engine loop.
            EngineLoop.Reset();
            Assert.Equal(first, Program.Describe(Program.Run(7)));
            EngineLoop.Reset();
            Assert.NotEqual(first, Program.Describe(Program.Run(8)));
        }
    }
}
