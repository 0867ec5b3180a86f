/*
 * Simulates waves as chains of particles that move in straight lines and bounce off walls, and
 * draws them as grey lines. World.Update steps every wave once per tick. A wave moves each
 * particle, then checks each neighbouring pair: it either inserts a filler particle to keep the
 * chain dense or records a break. At breaks it replaces itself with several waves that share its
 * energy by particle count. Waves add and remove themselves directly in the shared
 * MainGame.world.waves list, so that list changes while a tick is running.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace WaveStuffs
{   
    public class Wave
    {
        public List<Particle> particles;
        public bool cyclic;
        public float age, energy;
        /// <summary>
        /// Threshold for a dot product of unit directions: two directions whose dot is below this
        /// are further apart than MainGame.maxWaveSeparation.
        /// </summary>
        public static readonly float waveSeparation = (float)Math.Cos(MainGame.maxWaveSeparation);
        /// <summary>
        /// Squared so it can be compared with DistanceSquared without taking a square root.
        /// </summary>
        public static readonly float squareParticleSeparation = MainGame.particleSeparation * MainGame.particleSeparation;
        public Wave(List<Particle> particles, float energy = 1, bool cyclic = false, float age = 0)
        {
            this.particles = particles;
            this.energy = energy;
            this.cyclic = cyclic;
            this.age = age;
        }
        public static Wave CreateCircularWave(Vector2 centre, float energy = 1, int numParticles = 8)
        {
            var particles = new List<Particle>(numParticles);
            for (int i = 0; i < numParticles; i++)
            {
                // Directions are unit vectors spaced 2π/numParticles apart, and each particle
                // carries an equal share of the energy. For example, 8 particles give directions
                // 45° apart, each with energy/8.
                particles.Add(new Particle(centre, new Vector2((float)Math.Cos(2 * i * Math.PI / numParticles), (float)Math.Sin(2 * i * Math.PI / numParticles)), energy/numParticles));
            }
            return new Wave(particles, energy, cyclic: true);
        }
        public void Update()
        {
            // The wave removes itself from the world list here, which is why World.Update loops
            // over a copy.
            if (particles.Count < 3)
            {
                MainGame.world.waves.Remove(this);
                return;
            }
            age += (float)MainGame.acdeltaTime;
            // The lifetime limit scales inversely with waveSpeed. For example, a waveSpeed of 2
            // removes the wave once its age passes 5.
            if (age > (10 / MainGame.waveSpeed))
            {
                MainGame.world.waves.Remove(this);
                return;
            }
            var newParticles = new List<Particle>();
            var breaks = new List<int>();
            bool first = true;
            foreach(var oldParticle in particles)
            {
                // This check can insert a filler between the previous and the new particle, so
                // indices are read from the list's current Count rather than from a loop counter.
                // A break index is the index of the first particle of the next segment.
                var newParticle = UpdateParticle(oldParticle);
                newParticles.Add(newParticle);
                if (first) first = false;
                else if (CheckConnectedParticles(newParticles.Count - 2, newParticles.Count - 1, ref newParticles)) breaks.Add(newParticles.Count - 1);
            }
            // The closing pair of a cyclic wave is last-to-first. Its break index is Count, which
            // leaves an empty final segment. A filler for this pair is inserted at a+1, which is
            // the end of the list.
            if(cyclic && particles.Count > 2 && CheckConnectedParticles(newParticles.Count - 1, 0, ref newParticles)) breaks.Add(newParticles.Count);
            if (breaks.Any())
            {
                MainGame.breaks += breaks.Count;
                var particleLists = new List<List<Particle>>();
                // With 6 particles and breaks [2,4], this builds the segments [0,2), [2,4) and
                // [4,6).
                for (int i = 0; i < breaks.Count + 1; i++)
                {
                    int start = i == 0 ? 0 : breaks[i - 1];
                    int end = i == breaks.Count ? newParticles.Count : breaks[i];
                    particleLists.Add(newParticles.GetRange(start, end - start));
                }
                // In a cyclic wave the last segment continues into the first one, so the two are
                // joined. Using the example above, [4,5] is put in front of [0,1]. If the closing
                // pair broke, the last segment is empty and nothing is joined.
                if (cyclic)
                {
                    particleLists.First().InsertRange(0, particleLists.Last());
                    particleLists.RemoveAt(particleLists.Count - 1);
                }
                MainGame.world.waves.Remove(this);
                // The pieces are created non-cyclic and keep the parent's age. Energy is shared by
                // particle count, so a 2-particle piece of a 6-particle wave gets a third.
                MainGame.world.waves.AddRange(particleLists.Select(particleList => new Wave(particleList, energy * particleList.Count / newParticles.Count, age:age)));
            }
            else
            {
                particles = newParticles;
            }
        }
        /// <summary>
        /// The particle moves distanceToTravel along its direction. When it reaches the nearest
        /// wall, it reflects there and recurses with the remaining distance. The wall just hit is
        /// excluded so the particle is not detected again at its own start point. Energy is
        /// unchanged.
        /// </summary>
        public Particle UpdateParticle(Particle particle, float distanceToTravel = -1, Wall excludeWall = null)
        {
            if (distanceToTravel < 0) distanceToTravel = MainGame.WaveTravelDistance;
            Wall hitWall = null;
            Vector2? hit = null;
            foreach (Wall wall in MainGame.world.walls)
            {
                if (wall == excludeWall) continue;
                var collision = wall.DetectCollision(particle, distanceToTravel);
                // The nearest hit along the step is the wall reached first.
                if (collision.HasValue && (!hit.HasValue || Vector2.DistanceSquared(particle.position, collision.Value) < Vector2.DistanceSquared(particle.position, hit.Value)))
                {
                    hit = collision;
                    hitWall = wall;
                }
            }
            if (hit.HasValue)
            {
                var normal = hitWall.GetNormal(hit.Value);
                var newDirection = Vector2.Reflect(particle.direction, normal);
                float travelDistance = Vector2.Distance(particle.position, hit.Value);
                return UpdateParticle(new Particle(hit.Value, newDirection, particle.energy), distanceToTravel - travelDistance, hitWall);
            }
            return new Particle(particle.position + particle.direction * distanceToTravel, particle.direction, particle.energy);
        }

        /// <summary>
        /// This returns true when the pair a,b must break. It may instead change a and b and insert
        /// a filler at a+1, which grows the list by one.
        /// </summary>
        public static bool CheckConnectedParticles(int a, int b, ref List<Particle> particles)
        {
            var particleA = particles[a];
            var particleB = particles[b];
            var squareDistance = Vector2.DistanceSquared(particleA.position, particleB.position);
            if (squareDistance > squareParticleSeparation) // if the positions are too far apart
            {
                if (Vector2.Dot(particleA.direction, particleB.direction) < waveSeparation) //if it's only because the angle between the directions is too high...
                {
                    // This is a squared comparison, so it tests whether the distance is more than
                    // twice the separation.
                    if (squareDistance > 4 * squareParticleSeparation) return true; // ... but they're really far apart...
                    else if (MainGame.world.walls.Any(wall => wall.DetectCollision(new Particle(particleA.position, Vector2.Normalize(particleB.position - particleA.position), 0), Vector2.Distance(particleB.position, particleA.position)).HasValue)) return true; // ...or there's a wall between the two particles, break
                }
                else //if the big gap is because it's moving so quickly...
                {
                    if (MainGame.world.walls.Any(wall => wall.DetectCollision(new Particle(particleA.position, Vector2.Normalize(particleB.position - particleA.position), 0), Vector2.Distance(particleB.position, particleA.position)).HasValue)) return true; //...but there's a wall between the two particles, break.
                    // Each split alternates a particle between keeping 3/4 and keeping 2/3,
                    // toggling energyStretched. For example, two fresh particles with energy 1
                    // keep 0.75 each and give a 0.5 filler, so the total is conserved.
                    float factorA = particleA.energyStretched ? 2 / 3f : 0.75f;
                    float factorB = particleB.energyStretched ? 2 / 3f : 0.75f;
                    float departingEnergy = particleA.energy * (1 - factorA) + particleB.energy * (1 - factorB);
                    particles[a] = new Particle(particleA.position, particleA.direction, particleA.energy * factorA, !particleA.energyStretched);
                    particles[b] = new Particle(particleB.position, particleB.direction, particleB.energy * factorB, !particleB.energyStretched);
                    var newDirection = Vector2.Normalize(particleA.direction + particleB.direction);
                    var newPosition = (particleA.position + particleB.position) / 2;
                    var dotProd = Vector2.Dot(particleA.direction, particleB.direction); //cos of sum of angles
                    // The >= test catches dot values rounded to 1 or above, for which Acos would
                    // return NaN. In that case the filler goes at the midpoint.
                    if (dotProd >= 1) particles.Insert(a + 1, new Particle(newPosition, newDirection, departingEnergy));
                    else //arc of a circle
                    {
                        float sumAngles = (float)Math.Acos(dotProd);
                        float chord = Vector2.Distance(particleA.position, particleB.position);
                        // The offset is the sagitta of a circular arc through A and B with central
                        // angle sumAngles: chord·(1−cos(θ/2))/(2·sin(θ/2)). At 90° this is about
                        // 0.207·chord, along the bisector, so the filler lies on that arc.
                        Vector2 outOfMiddle = newPosition + newDirection * chord * (float)((1 - Math.Cos(sumAngles / 2)) / (2 * Math.Sin(sumAngles / 2)));
                        particles.Insert(a + 1, new Particle(outOfMiddle, newDirection, departingEnergy));
                    }
                }
            }
            return false;
        }
        public void Draw(GraphicsDevice graphics)
        {
            if (particles.Count > 1)
            {
                var points = particles.Select(p => new VertexPositionColor(new Vector3(p.position, 0), DetermineColour(p.energy)));
                // The first vertex is repeated at the end so that the line strip closes the loop.
                if (cyclic) points = points.Append(points.First());
                var vertices = points.ToArray();
                // A new buffer is built on every draw and is disposed when the method ends.
                using var vertBuffer = new VertexBuffer(graphics, typeof(VertexPositionColor), vertices.Length, BufferUsage.WriteOnly);
                vertBuffer.SetData(vertices);
                graphics.SetVertexBuffer(vertBuffer);
                foreach (EffectPass pass in MainGame.effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    graphics.DrawPrimitives(PrimitiveType.LineStrip, 0, vertices.Length - 1);
                }
            }
            else
            {
                // A lone particle is drawn as a short segment 2/pixelsPerUnit long along its
                // direction.
                var colour = DetermineColour(particles[0].energy);
                var vertices = new VertexPositionColor[] { 
                    new VertexPositionColor(new Vector3(particles[0].position, 0), colour),
                    new VertexPositionColor(new Vector3(particles[0].position + 2 * particles[0].direction / MainGame.pixelsPerUnit, 0), colour)
                };
                using var vertBuffer = new VertexBuffer(graphics, typeof(VertexPositionColor), 2, BufferUsage.WriteOnly);
                vertBuffer.SetData(vertices);
                graphics.SetVertexBuffer(vertBuffer);
                foreach (EffectPass pass in MainGame.effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    graphics.DrawPrimitives(PrimitiveType.LineStrip, 0, 1);
                }
            }
            
        }
        public static Color DetermineColour(float energy)
        {
            if (energy >= 1) return Color.White;
            // The sigmoid factor is close to 0 above energy 0.1, which gives near-white. Below
            // that, the shade tends to log2(e+1)^0.2. For example, e=0.01 gives about 0.46, and
            // e=0 gives about 0.05.
            float colVal = (float)((Math.Pow(Math.Log2(energy + 1), 0.2) - 1) * (1 / (1 + Math.Exp(30 * (energy - 0.1)))) + 1);
            return new Color(colVal, colVal, colVal);
        }
        public struct Particle
        {
            public readonly Vector2 position;
            public readonly Vector2 direction;
            public readonly float energy;
            public readonly bool energyStretched;
            public Particle(Vector2 position, Vector2 direction, float energy, bool energyStretched=false)
            {
                this.position = position;
                this.direction = direction;
                this.energy = energy;
                this.energyStretched = energyStretched;
                // A NaN position is written to the console; the particle is still created.
                if (float.IsNaN(position.X) || float.IsNaN(position.Y)) Console.WriteLine(position);
            }
        }
    }
    public class World
    {
        public List<Wall> walls;
        public List<Wave> waves;
        /// <summary>
        /// Cleared at the start of each World.Update.
        /// </summary>
        public List<Vector2> collisions = new List<Vector2>();
        public World(List<Wall> walls, List<Wave> waves)
        {
            this.walls = walls;
            this.waves = waves;
        }
        public void Update()
        {
            collisions = new List<Vector2>();
            // Iterates over a copy because Wave.Update removes and adds entries in this same list.
            foreach (Wave wave in new List<Wave>(waves)) wave.Update();
        }
        public void Draw(GraphicsDevice graphics)
        {
            // Walls are drawn before waves.
            foreach (var wall in walls)
            {
                wall.Draw(graphics);
            }
            foreach(var wave in waves)
            {
                wave.Draw(graphics);
            }
        }
    }
}
