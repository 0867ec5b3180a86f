/*
 * Models a circular wall: DetectCollision finds where a particle's straight step crosses the
 * circle, GetNormal gives the radial direction out from the centre, and Draw outlines it with 32
 * segments. The squared radius is stored once for the intersection test.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace WaveStuffs
{
    public class RoundWall : Wall
    {
        public readonly Vector2 centre;
        public readonly float radius;
        private readonly float squareRadius;
        public RoundWall(Vector2 centre, float radius) : base()
        {
            this.centre = centre;
            this.radius = radius;
            this.squareRadius = radius * radius;
        }
        public override Vector2? DetectCollision(Wave.Particle particle, float distanceToTravel = -1)
        {
            // A negative distance, the default −1, means use this Update's WaveTravelDistance.
            if (distanceToTravel < 0)
            {
                distanceToTravel = MainGame.WaveTravelDistance;
            }
            Vector2 displacement = particle.direction * distanceToTravel;
            float squareStartDistance = Vector2.DistanceSquared(particle.position, centre);
            Vector2 startOffset = particle.position - centre;
            // Solves |startOffset + u·displacement|² = radius² for u, with a = distanceToTravel²
            // (|displacement|² for a unit direction), b = linearCoefficient, c =
            // squareStartDistance − squareRadius.
            double magnitudeSquared = (double)distanceToTravel * distanceToTravel;
            double linearCoefficient = 2 * Vector2.Dot(displacement, startOffset);

            // Picks the larger root when the roots' midpoint −b/2a lies before half the step (b >
            // −a), otherwise the smaller.
            int sign = linearCoefficient > -magnitudeSquared ? 1 : - 1;
            // A zero discriminant, a tangent touch, counts as no hit.
            if (linearCoefficient * linearCoefficient - 4 * magnitudeSquared * (squareStartDistance - squareRadius) > 0)
            {
                double quadraticSolution = (-linearCoefficient + sign * Math.Sqrt(linearCoefficient * linearCoefficient - 4 * magnitudeSquared * (squareStartDistance - squareRadius))) / (2 * magnitudeSquared);
                // Only hits after the start and within this step count. Example: start at the
                // centre, radius 0.5, distance 1: b = 0, c = −0.25, u = (0 + 1)/2 = 0.5.
                if (quadraticSolution > 0 && quadraticSolution <= 1)
                {
                    return particle.position + displacement * (float)quadraticSolution;
                }
            }

            return null;
        }
        public override Vector2 GetNormal(Vector2 position)
        {
            return Vector2.Normalize(position - centre);
        }

        public override void Draw(GraphicsDevice graphics)
        {
            int numPoints = 32;
            VertexPositionColor[] vertices = new VertexPositionColor[numPoints + 1];
            for (int i = 0; i < numPoints; i++)
            {
                vertices[i] = new VertexPositionColor(new Vector3(centre + radius * new Vector2((float)Math.Cos(2 * i * Math.PI / numPoints), (float)Math.Sin(2 * i * Math.PI / numPoints)), 0), Color.White);
            }
            vertices[numPoints] = vertices[0];
            using VertexBuffer buffer = new VertexBuffer(graphics, typeof(VertexPositionColor), numPoints + 1, BufferUsage.WriteOnly);
            buffer.SetData<VertexPositionColor>(vertices);
            graphics.SetVertexBuffer(buffer);
            foreach (EffectPass pass in MainGame.effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                graphics.DrawPrimitives(PrimitiveType.LineStrip, 0, numPoints);
            }
        }
    }
}
