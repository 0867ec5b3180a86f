using Microsoft.Xna.Framework;
using WaveStuffs;
using Xunit;

// MainGame keeps its state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WaveStuffs.Tests
{
    /// <summary>
    /// The program's jobs, through frames of the real game under a display.
    /// </summary>
    public class GameTests
    {
        [Fact]
        public void FirstFrameBuildsTheStartingSceneAndLoadsTheEffect()
        {
            using var game = new MainGame();
            game.RunOneFrame();

            Assert.Collection(MainGame.world.walls,
                wall => Assert.Equal(new Vector2(1, 1), ((StraightWall)wall).vertices.Item2),
                wall => Assert.Equal(new Vector2(1.05f, -1), ((StraightWall)wall).vertices.Item2),
                wall => Assert.Equal(new Vector2(-1, -2), ((RoundWall)wall).centre));
            Assert.Equal(8, Assert.Single(MainGame.world.waves).particles.Count);
            Assert.NotNull(MainGame.effect.Parameters["WorldViewProjection"]);
        }
    }
}
