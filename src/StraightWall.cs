/*
 * Models a straight wall segment: DetectCollision intersects a particle's step with the segment
 * using 2D cross products, GetNormal returns one fixed unit normal, and Draw renders a single
 * line. delta and normal are computed once in the constructor from the two vertices.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace WaveStuffs
{
    public class StraightWall : Wall
    {
        public readonly Tuple<Vector2, Vector2> vertices;
        private readonly Vector2 delta;
        private readonly Vector2 normal;

        public StraightWall(Vector2 vertex1, Vector2 vertex2) : this(new Tuple<Vector2, Vector2>(vertex1, vertex2))
        {
        }
        public StraightWall(Tuple<Vector2, Vector2> vertices)
        {
            this.vertices = vertices;
            delta = vertices.Item2 - vertices.Item1;
            // Rotates delta 90° counterclockwise, so which side the normal faces depends on vertex
            // order.
            normal = Vector2.Normalize(new Vector2(-delta.Y, delta.X));
        }
        
        public override Vector2? DetectCollision(Wave.Particle particle, float distanceToTravel = -1)
        {
            // A negative distance, the default −1, means use this Update's WaveTravelDistance.
            if (distanceToTravel < 0)
            {
                distanceToTravel = MainGame.WaveTravelDistance;
            }
            Vector2 displacement = particle.direction * distanceToTravel;
            // Zero means the path and wall are parallel, so no single hit point exists.
            float denominator = Tools.CrossProduct(displacement, delta);

            if (denominator == 0)
            {
                return null;
            }
            Vector2 startOffset = vertices.Item1 - particle.position;
            // Solving position + u·displacement = Item1 + w·delta by crossing both sides gives u =
            // t/denominator along the step and w = s/denominator along the wall.
            float t = Tools.CrossProduct(startOffset, delta);
            // The check is written by the sign of denominator so no division is needed:
            // t/denominator must be in (0, 1], excluding the start point.
            if (denominator > 0 ? t <= 0 || t > denominator : t >= 0 || t < denominator)
            {
                return null;
            }
            float s = Tools.CrossProduct(startOffset, displacement);
            // s/denominator must lie in [0, 1], so hits exactly on either endpoint count.
            if (denominator > 0 ? s < 0 || s > denominator : s > 0 || s < denominator)
            {
                return null;
            }
            // Example: denominator 2, t 1 puts the hit halfway along this step.
            return particle.position + displacement * t / denominator;
        }
        public override Vector2 GetNormal(Vector2 position)
        {
            return normal;
        }
        /// <summary>
        /// Draws the segment as one line with the shared effect; the buffer is disposed when the
        /// method returns.
        /// </summary>
        public override void Draw(GraphicsDevice graphics)
        {
            using VertexBuffer buffer = new VertexBuffer(graphics, typeof(VertexPositionColor), 2, BufferUsage.WriteOnly);

            buffer.SetData<VertexPositionColor>(new VertexPositionColor[] { new VertexPositionColor(new Vector3(vertices.Item1, 0), Color.White), new VertexPositionColor(new Vector3(vertices.Item2, 0), Color.White) });
            graphics.SetVertexBuffer(buffer);
            foreach (EffectPass pass in MainGame.effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                graphics.DrawPrimitives(PrimitiveType.LineList, 0, 1);
            }
        }
    }
}
