/*
 * Wall contract: find where a particle's step hits it, give a normal there, and draw it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WaveStuffs
{
    public abstract class Wall
    {
        public abstract Vector2? DetectCollision(Wave.Particle particle, float distanceToTravel = -1);
        public abstract Vector2 GetNormal(Vector2 position);
        public abstract void Draw(GraphicsDevice graphics);
    }
}
