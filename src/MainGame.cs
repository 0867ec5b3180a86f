/*
 * Runs the simulation loop: Update reads keyboard and mouse, HandleInput turns them into named
 * controls in pressedControls, and the rest of Update uses those names to move and zoom the
 * camera, add or remove walls and waves, and step the world. Edge-triggered controls compare
 * against the previous frame's states, which are saved at the end of every Update, when
 * pressedControls is also emptied. A left-button drag places a wall from the press point to the
 * release point, straight or round depending on roundWall. Draw sets the shared effect's
 * transform, draws the world and previews the wall being dragged.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WaveStuffs
{
    public class MainGame : Game
    {

        public static readonly float waveSpeed = 1f;
        public static readonly float movementSpeed = 1f;
        public static readonly float zoomSpeed = 2f;
        public static readonly float particleSeparation = .005f;
        public static readonly float maxWaveSeparation = (float)(Math.PI / 4);

        /// <summary>
        /// Elapsed time capped at 1/30 s in Update; camera movement, zoom and WaveTravelDistance
        /// all scale by it.
        /// </summary>
        public static double deltaTime;
        public static double acdeltaTime; //actual delta time
        /// <summary>
        /// When true the world steps every Update; Space toggles it and Enter pauses it.
        /// </summary>
        public static bool active = false;
        /// <summary>
        /// Set right after Exit() so Update returns before touching the camera or world for the
        /// rest of that frame.
        /// </summary>
        public static bool exiting = false;

        /// <summary>
        /// True between left-button press and release; Draw uses it to preview the wall being
        /// dragged.
        /// </summary>
        public static bool clicking = false;
        public static bool roundWall = false;
        public static Vector2 startClick;
        public static Vector2 endClick;

        public static KeyboardState keyboardState;
        public static KeyboardState previousKeyboardState;
        public static MouseState mouseState;
        public static MouseState previousMouseState;
        /// <summary>
        /// Names of controls active this Update, filled by HandleInput and replaced by an empty set
        /// at the end of Update, so GetControl only answers meaningfully during Update.
        /// </summary>
        public static HashSet<string> pressedControls = new HashSet<string>();

        /// <summary>
        /// Distance a wave particle moves this step, waveSpeed × deltaTime, e.g. 1 × 1/30 ≈ 0.033
        /// units at the cap; walls use it when no distance is passed.
        /// </summary>
        public static float WaveTravelDistance;
        /// <summary>
        /// Zoom times the shorter viewport side, e.g. zoom 0.2 on 800×600 gives 120.
        /// </summary>
        public static float pixelsPerUnit;
        public static float aspectRatio;

        private GraphicsDeviceManager _graphics;
        public static World world;
        public static Camera camera;

        public static Effect effect;

        public static int breaks = 0;

        /// <summary>
        /// Moves the camera position to the origin, then scales X by zoom and Y by zoom ×
        /// aspectRatio so world units stay square on screen. On 800×600 at zoom 0.2, one unit spans
        /// 0.2 × 400 = 80 pixels across and 0.2 × 1.333 × 300 = 80 pixels up.
        /// </summary>
        public static Matrix WorldViewMatrix
        {
            get
            {
                return
                    Matrix.CreateTranslation(new Vector3(-camera.position, 0f))
                    * Matrix.CreateScale(camera.zoom, camera.zoom * aspectRatio, 1f)
                    ;
            }
        }

        public MainGame()
        {
            // Vsync paces frames, and with IsFixedTimeStep false Update runs once per frame with
            // the real elapsed time.
            _graphics = new GraphicsDeviceManager(this) { SynchronizeWithVerticalRetrace = true };
            Content.RootDirectory = "Content";
            IsMouseVisible = true;
            Window.AllowUserResizing = true;
            IsFixedTimeStep = false;
        }

        protected override void Initialize()
        {
            // Starting scene: two straight walls meeting at (1, -1), a round wall of radius 1 at
            // (-1, -2) and one circular wave at the origin; undo can remove these walls too.
            world = new World(new List<Wall>() { new StraightWall(new Vector2(1, -1), new Vector2(1, 1)), new StraightWall(new Vector2(1, -1), new Vector2(1.05f, -1)), new RoundWall(new Vector2(-1, -2), 1) }, new List<Wave>() { Wave.CreateCircularWave(Vector2.Zero, 100f, 8) });
            camera = new Camera(new Vector2(0, 0), .2f);
            // Culling is off so primitives are drawn whatever their winding.
            var rasterizerState = new RasterizerState();
            rasterizerState.CullMode = CullMode.None;
            GraphicsDevice.RasterizerState = rasterizerState;
            base.Initialize();
        }

        protected override void LoadContent()
        {
            effect = Content.Load<Effect>("effect");
        }

        protected override void Update(GameTime gameTime)
        {
            // Input events
            keyboardState = Keyboard.GetState();
            mouseState = Mouse.GetState();
            HandleInput();
            if (exiting)
            {
                return;
            }

            // XOR ignores opposite keys held together. deltaTime here still holds the previous
            // Update's value (0 on the first frame). Dividing by zoom keeps on-screen speed
            // steady: at zoom 0.2 and 1/60 s the camera moves about 0.083 units.
            if (GetControl("up") ^ GetControl("down"))
            {
                camera.position += Vector2.UnitY * (float)(movementSpeed * deltaTime / camera.zoom * (GetControl("up") ? 1 : -1));
            }
            if (GetControl("left") ^ GetControl("right"))
            {
                camera.position += Vector2.UnitX * (float)(movementSpeed * deltaTime / camera.zoom * (GetControl("right") ? 1 : -1));
            }
            if (GetControl("zoomIn") ^ GetControl("zoomOut"))
            {
                // zoomSpeed^deltaTime multiplies out to doubling or halving the zoom per second
                // held, whatever the frame rate; 0.5 s gives a factor of about 1.414.
                float magnitude = (float)Math.Pow(zoomSpeed, deltaTime);
                if (GetControl("zoomIn"))
                {
                    camera.zoom *= magnitude;
                }
                else
                {
                    camera.zoom /= magnitude;
                }
            }
            // Fires once per Z press and removes the newest wall.
            if (GetControl("undo") && world.walls.Count > 0)
            {
                world.walls.RemoveAt(world.walls.Count - 1);
            }
            if (GetControl("delWaves"))
            {
                world.waves = new List<Wave>();
            }
            if (GetControl("swapWall"))
            {
                roundWall = !roundWall;
            }
            // Only one of these runs per Update; press stores the start point and release builds
            // the wall from it.
            if (GetControl("startClick"))
            {
                startClick = ScreenPointToWorld(mouseState.Position);
            }
            else if (GetControl("endClick"))
            {
                endClick = ScreenPointToWorld(mouseState.Position);
                if (roundWall)
                {
                    // The drag length becomes the radius, so the release point lies on the circle.
                    float radius = Vector2.Distance(startClick, ScreenPointToWorld(mouseState.Position));
                    world.walls.Add(new RoundWall(startClick, radius));
                }
                else
                {
                    world.walls.Add(new StraightWall(startClick, endClick));
                }
            }

            acdeltaTime = gameTime.ElapsedGameTime.TotalSeconds;
            // After a stall the simulation advances at most 30/900 = 1/30 s in one Update instead
            // of jumping.
            deltaTime = Math.Min(acdeltaTime, 30d / 900);
            WaveTravelDistance = (float)(waveSpeed * deltaTime);
            pixelsPerUnit = camera.zoom * MathF.Min(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
            aspectRatio = GraphicsDevice.Viewport.AspectRatio;

            if (GetControl("rightClick"))
            {
               world.waves.Add(Wave.CreateCircularWave(ScreenPointToWorld(mouseState.Position), 100f, 8));
            }
            
            // Enter while paused adds "frame", stepping the world exactly once.
            if (active || GetControl("frame"))
            {
                world.Update();
            }

            base.Update(gameTime);
            // Cleared after base.Update so this frame's controls don't carry over; the saved
            // states feed next frame's edge detection.
            pressedControls = new HashSet<string>();
            previousKeyboardState = keyboardState;
            previousMouseState = mouseState;
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            // Wall Draw methods apply passes of this same effect, so the matrix must be set before
            // world.Draw.
            effect.Parameters["WorldViewProjection"].SetValue(WorldViewMatrix);

            world.Draw(GraphicsDevice);
            if (clicking)
            {
                if (roundWall)
                {
                    // Same 32-segment circle as RoundWall.Draw, centred on the press point with
                    // the current drag length as radius; the extra vertex repeats the first so the
                    // LineStrip closes.
                    int numPoints = 32;
                    float radius = Vector2.Distance(startClick, ScreenPointToWorld(mouseState.Position));
                    VertexPositionColor[] vertices = new VertexPositionColor[numPoints+1];
                    for (int i = 0; i < numPoints; i++)
                    {
                        vertices[i] = new VertexPositionColor(new Vector3(startClick + radius * new Vector2((float)Math.Cos(2 * i * Math.PI / numPoints), (float)Math.Sin(2 * i * Math.PI / numPoints)),0), Color.White);
                    }
                    vertices[numPoints] = vertices[0];
                    using VertexBuffer buffer = new VertexBuffer(GraphicsDevice, typeof(VertexPositionColor), numPoints+1, BufferUsage.WriteOnly);
                    buffer.SetData<VertexPositionColor>(vertices);
                    GraphicsDevice.SetVertexBuffer(buffer);
                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        GraphicsDevice.DrawPrimitives(PrimitiveType.LineStrip, 0, numPoints);
                    }
                }
                else
                {
                    using VertexBuffer buffer = new VertexBuffer(GraphicsDevice, typeof(VertexPositionColor), 2, BufferUsage.WriteOnly);

                    // Previews a straight wall from the press point to the cursor.
                    buffer.SetData<VertexPositionColor>(new VertexPositionColor[] { new VertexPositionColor(new Vector3(startClick, 0), Color.White), new VertexPositionColor(new Vector3(ScreenPointToWorld(mouseState.Position), 0), Color.White) });
                    GraphicsDevice.SetVertexBuffer(buffer);
                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, 0, 1);
                    }
                }
            }
        }
        public static bool GetControl(string control)
        {
            return pressedControls.Contains(control);
        }
        /// <summary>
        /// Space toggles running; Enter, checked only when Space wasn't just pressed, pauses a
        /// running world or queues one "frame" step. Movement and zoom keys count while held, the
        /// rest only on the frame they go down.
        /// </summary>
        private void HandleInput()
        {
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || keyboardState.IsKeyDown(Keys.Escape))
            {
                Exit();
                exiting = true;
                return;
            }
            if (GetKeyPressedThisFrame(Keys.Space))
            {
                active = !active;
            }
            else if (GetKeyPressedThisFrame(Keys.Enter))
            {
                if (active)
                {
                    active = false;
                }
                else
                {
                    pressedControls.Add("frame");
                }
            }
            if (keyboardState.IsKeyDown(Keys.W))
            {
                pressedControls.Add("up");
            }
            if (keyboardState.IsKeyDown(Keys.A))
            {
                pressedControls.Add("left");
            }
            if (keyboardState.IsKeyDown(Keys.S))
            {
                pressedControls.Add("down");
            }
            if (keyboardState.IsKeyDown(Keys.D))
            {
                pressedControls.Add("right");
            }
            if (keyboardState.IsKeyDown(Keys.OemPlus))
            {
                pressedControls.Add("zoomIn");
            }
            if (keyboardState.IsKeyDown(Keys.OemMinus))
            {
                pressedControls.Add("zoomOut");
            }
            if (GetKeyPressedThisFrame(Keys.Q))
            {
                pressedControls.Add("swapWall");
            }
            if (GetKeyPressedThisFrame(Keys.Z))
            {
                pressedControls.Add("undo");
            }
            if (GetKeyPressedThisFrame(Keys.X))
            {
                pressedControls.Add("delWaves");
            }
            // Press and release are found against previousMouseState, so a click spans at least
            // two Updates.
            if (mouseState.LeftButton == ButtonState.Pressed && previousMouseState.LeftButton == ButtonState.Released)
            {
                clicking = true;
                pressedControls.Add("startClick");
            }
            else if (mouseState.LeftButton == ButtonState.Released && previousMouseState.LeftButton == ButtonState.Pressed)
            {
                clicking = false;
                pressedControls.Add("endClick");
            }
            if (mouseState.RightButton == ButtonState.Pressed && previousMouseState.RightButton == ButtonState.Released)
            {
                pressedControls.Add("rightClick");
            }
        }
        /// <summary>
        /// True only on the first Update a key is down, since previousKeyboardState is saved at the
        /// end of each Update.
        /// </summary>
        public static bool GetKeyPressedThisFrame(Keys key)
        {
            return (keyboardState.IsKeyDown(key) && previousKeyboardState.IsKeyUp(key));
        }
        /// <summary>
        /// Maps the current mouse position to world space: both axes divide by viewport width to
        /// match WorldViewMatrix's square units, Y is flipped, and the offset moves the origin to
        /// the viewport centre before zoom is undone. On 800×600 at (400, 300): x = 800/800 − 1 =
        /// 0, y = −600/800 + 0.75 = 0, giving the camera position.
        /// </summary>
        public Vector2 ScreenPointToWorld(Point point)
        {
            return ((2 * new Vector2(mouseState.Position.X, -mouseState.Position.Y) / GraphicsDevice.Viewport.Bounds.Width) + new Vector2(-1, 1 / aspectRatio)) / camera.zoom + camera.position;
        }
    }
}
