/*
 * Checks the simulation's rules on small worlds built in each test, calling wall collision, wave
 * splitting, world updates and colouring directly. Several tests replace the static MainGame.world
 * and timing fields first, because Wave and World read them.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Linq;
using WaveStuffs;
using Xunit;

namespace WaveStuffs.Tests
{
    /// <summary>
    /// The rules the simulation rests on, on worlds built here.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Builds a particle of energy 1, so energy sums in the tests are easy to predict.
        /// </summary>
        private static Wave.Particle Heading(float x, float y, Vector2 direction)
        {
            return new Wave.Particle(new Vector2(x, y), direction, 1);
        }

        [Fact]
        public void StraightWallIsHitWithinTheStepButNotAtItsStart()
        {
            var wall = new StraightWall(new Vector2(1, -1), new Vector2(1, 1));

            Assert.Equal(new Vector2(1, 0), wall.DetectCollision(Heading(0.5f, 0, Vector2.UnitX), 1));
            // A particle that starts on the wall is not counted as hitting it.
            Assert.Null(wall.DetectCollision(Heading(1, 0, Vector2.UnitX), 1));
            // A step of 0.5 from x = 0.5 ends exactly on the wall and still hits it.
            Assert.Equal(new Vector2(1, 0), wall.DetectCollision(Heading(0.5f, 0, Vector2.UnitX), 0.5f));
            Assert.Equal(new Vector2(1, 1), wall.DetectCollision(Heading(0.5f, 1, Vector2.UnitX), 1));
            // Moving parallel to the wall never meets it.
            Assert.Null(wall.DetectCollision(Heading(0.5f, 0, Vector2.UnitY), 1));
        }

        [Fact]
        public void RoundWallIsHitFromOutsideAndFromInside()
        {
            var wall = new RoundWall(Vector2.Zero, 1);

            Assert.Equal(new Vector2(-1, 0), wall.DetectCollision(Heading(-2, 0, Vector2.UnitX), 2));
            // From the centre, heading right with a step of 2, the hit is on the far side at (1,
            // 0).
            Assert.Equal(new Vector2(1, 0), wall.DetectCollision(Heading(0, 0, Vector2.UnitX), 2));
        }

        [Fact]
        public void StretchedNeighboursGetAFillerAndAWallBetweenThemBreaksTheWave()
        {
            MainGame.world = new World(new List<Wall>(), new List<Wave>());
            var particles = new List<Wave.Particle> { Heading(0, 0, Vector2.UnitY), new Wave.Particle(new Vector2(0.008f, 0), Vector2.Normalize(new Vector2(0.1f, 1)), 0.5f) };

            // With no walls, the stretched pair stays connected, and a filler is inserted between
            // them at index 1.
            Assert.False(Wave.CheckConnectedParticles(0, 1, ref particles));
            Assert.Equal(3, particles.Count);
            // The filler's energy comes from the pair, so 1 + 0.5 is kept.
            Assert.Equal(1.5f, particles.Sum(particle => particle.energy), 5);
            Assert.InRange(particles[1].position.X, 0, 0.008f);

            MainGame.world.walls.Add(new StraightWall(new Vector2(0.004f, -1), new Vector2(0.004f, 1)));
            // A wall at x = 0.004 lies between indices 0 and 2, so the wave is reported broken
            // there.
            Assert.True(Wave.CheckConnectedParticles(0, 2, ref particles));

            // Neighbours heading apart, under twice the separation apart, across the same wall.
            var diverging = new List<Wave.Particle> { Heading(0, 0, -Vector2.UnitX), Heading(0.008f, 0, Vector2.UnitX) };
            Assert.True(Wave.CheckConnectedParticles(0, 1, ref diverging));
        }

        [Fact]
        public void WavesThatAreOldOrTooShortVanish()
        {
            MainGame.acdeltaTime = 0.1;
            var old = Wave.CreateCircularWave(Vector2.Zero);
            old.age = 10;
            var shortWave = new Wave(new List<Wave.Particle> { Heading(0, 0, Vector2.UnitX), Heading(0, 0, Vector2.UnitY) });
            MainGame.world = new World(new List<Wall>(), new List<Wave> { old, shortWave });

            // A single Update removes both the aged wave and the two-particle wave.
            MainGame.world.Update();

            Assert.Empty(MainGame.world.waves);
        }

        [Fact]
        public void ACyclicWaveCutBetweenItsLastAndFirstParticlesKeepsItsOrder()
        {
            // d points at -22.5°, halfway between the 8-particle ring's particles at 0° and -45°,
            // so the wall runs between the last and first particles.
            var d = new Vector2((float)System.Math.Cos(-System.Math.PI / 8), (float)System.Math.Sin(-System.Math.PI / 8));
            MainGame.WaveTravelDistance = 1 / 30f;
            MainGame.acdeltaTime = 1 / 30d;
            MainGame.world = new World(new List<Wall> { new StraightWall(0.002f * d, d) }, new List<Wave> { Wave.CreateCircularWave(Vector2.Zero, 1, 8) });

            MainGame.world.Update();
            var piece = Assert.Single(MainGame.world.waves);
            // After one step of 1/30, the piece starts with the 0° particle and ends with the -45°
            // one.
            Assert.Equal(1 / 30f, piece.particles.First().position.X, 4);
            Assert.True(Vector2.Distance(new Vector2(1, -1) / 30 / (float)System.Math.Sqrt(2), piece.particles.Last().position) < 1e-5f);

            MainGame.world.Update();
            // A second Update still leaves one piece, with energy 1.
            Assert.Equal(1, Assert.Single(MainGame.world.waves).energy, 5);
        }

        [Fact]
        public void BrightnessFollowsEnergy()
        {
            Assert.Equal(Color.White, Wave.DetermineColour(1));
            // Lower energy dims the colour below white.
            Assert.True(Wave.DetermineColour(0.01f).R < 255);
        }
    }
}
