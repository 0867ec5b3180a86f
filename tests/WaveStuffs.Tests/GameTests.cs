using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.Linq;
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
        /// <summary>
        /// Raises the given controls, as HandleInput would, and runs one Update and Draw.
        /// </summary>
        private static void Frame(MainGame game, params string[] controls)
        {
            MainGame.pressedControls.UnionWith(controls);
            game.RunOneFrame();
        }

        /// <summary>
        /// Presses at the window's centre and releases to its right; returns the world points the
        /// game read under the pointer on those frames.
        /// </summary>
        private static (Vector2, Vector2) Drag(MainGame game)
        {
            Mouse.SetPosition(400, 240);
            Frame(game, "startClick");
            var start = game.ScreenPointToWorld(Point.Zero);
            Mouse.SetPosition(480, 240);
            Frame(game, "endClick");
            return (start, game.ScreenPointToWorld(Point.Zero));
        }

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

        [Fact]
        public void FrameStepsThePausedWorldAndParticlesReflectOffWalls()
        {
            using var game = new MainGame();
            game.RunOneFrame();
            Frame(game);
            Assert.All(MainGame.world.waves.Single().particles, particle => Assert.Equal(Vector2.Zero, particle.position));

            Frame(game, "frame");
            Assert.True(MainGame.world.waves.SelectMany(wave => wave.particles).Max(particle => particle.position.X) > 0);

            // Heading right from 0.1 before the wall at x = 1, a step of 0.3 ends 0.2 back from it.
            var wave = MainGame.world.waves.First();
            var bounced = wave.UpdateParticle(new Wave.Particle(new Vector2(0.9f, 0), Vector2.UnitX, 1), 0.3f);
            Assert.Equal(0.8f, bounced.position.X, 5);
            Assert.Equal(-Vector2.UnitX, bounced.direction);
        }

        [Fact]
        public void PanMovesTheSameOnScreenAtAnyZoomAndZoomScales()
        {
            using var game = new MainGame();
            game.RunOneFrame();
            MainGame.camera.zoom = 0.5f;
            // The camera moves before Update measures this frame, so by the last frame's time.
            float step = (float)(MainGame.movementSpeed * MainGame.deltaTime / 0.5f);
            Frame(game, "right", "up");
            Assert.Equal(step, MainGame.camera.position.X, 5);
            Assert.Equal(step, MainGame.camera.position.Y, 5);

            float zoom = 0.5f * (float)System.Math.Pow(MainGame.zoomSpeed, MainGame.deltaTime);
            Frame(game, "zoomIn");
            Assert.Equal(zoom, MainGame.camera.zoom, 5);
            zoom /= (float)System.Math.Pow(MainGame.zoomSpeed, MainGame.deltaTime);
            Frame(game, "zoomOut");
            Assert.Equal(zoom, MainGame.camera.zoom, 5);
        }

        [Fact]
        public void DragsAddStraightAndRoundWallsAndUndoRemovesTheLast()
        {
            using var game = new MainGame();
            game.RunOneFrame();
            var (start, end) = Drag(game);
            var straight = Assert.IsType<StraightWall>(MainGame.world.walls.Last());
            Assert.Equal(start, straight.vertices.Item1);
            Assert.Equal(end, straight.vertices.Item2);

            Frame(game, "swapWall");
            (start, end) = Drag(game);
            Frame(game, "swapWall");
            var round = Assert.IsType<RoundWall>(MainGame.world.walls.Last());
            Assert.Equal(start, round.centre);
            Assert.Equal(Vector2.Distance(start, end), round.radius);

            Frame(game, "undo");
            Assert.Same(straight, MainGame.world.walls.Last());
            MainGame.world.walls.Clear();
            Frame(game, "undo");
            Assert.Empty(MainGame.world.walls);
        }

        [Fact]
        public void RightClickAddsAWaveAtThePointerAndDelWavesRemovesAll()
        {
            using var game = new MainGame();
            game.RunOneFrame();
            Mouse.SetPosition(480, 240);
            Frame(game, "rightClick");
            var pointer = game.ScreenPointToWorld(Point.Zero);
            Assert.Equal(2, MainGame.world.waves.Count);
            Assert.All(MainGame.world.waves.Last().particles, particle => Assert.Equal(pointer, particle.position));

            Frame(game, "delWaves");
            Assert.Empty(MainGame.world.waves);
        }
    }
}
