/*
 * Holds the camera's world position, shown at screen centre, and its zoom factor.
 */
using Microsoft.Xna.Framework;

namespace WaveStuffs
{
    public class Camera
    {
        public Vector2 position;
        public float zoom;

        public Camera(Vector2 position, float zoom)
        {
            this.position = position;
            this.zoom = zoom;
        }
    }
}
