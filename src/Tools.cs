/*
 * Returns the scalar z-component of two 2D vectors' cross product.
 */
using Microsoft.Xna.Framework;

namespace WaveStuffs
{
    public static class Tools
    {
        public static float CrossProduct(Vector2 left, Vector2 right)
        {
            return left.X * right.Y - left.Y * right.X;
        }
    }
}
