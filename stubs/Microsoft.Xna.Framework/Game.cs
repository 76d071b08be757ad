// Stand-in for XNA Game Studio 3.1 (Microsoft.Xna.Framework), not the real framework: the game loop
// and its components. Run shows the back buffer in a Windows Forms window and feeds the window's
// keys to the stand-in pad (see Input.cs).
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Keyboard = Microsoft.Xna.Framework.Input.Keyboard;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }

    public class GameTime
    {
        public GameTime(TimeSpan elapsedGameTime)
        {
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan ElapsedGameTime { get; private set; }
    }

    public class GameComponent
    {
        public GameComponent(Game game)
        {
            Game = game;
        }

        public Game Game { get; private set; }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }
    }

    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game)
            : base(game)
        {
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return Game.GraphicsDevice; }
        }

        public override void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }
    }

    public class GraphicsDeviceManager
    {
        readonly Game game;

        public GraphicsDeviceManager(Game game)
        {
            this.game = game;
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return game.GraphicsDevice; }
        }
    }

    public class Game : IDisposable
    {
        /// <summary>
        /// XNA's default back buffer size.
        /// </summary>
        const int BackBufferWidth = 800;
        const int BackBufferHeight = 600;
        /// <summary>
        /// Past this many updates behind, the game slows down instead of catching up.
        /// </summary>
        const int MaxUpdatesPerDraw = 5;
        bool exiting;

        public Game()
        {
            GraphicsDevice = new GraphicsDevice(BackBufferWidth, BackBufferHeight);
            Content = new ContentManager();
            Components = new Collection<GameComponent>();
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public ContentManager Content { get; private set; }
        public Collection<GameComponent> Components { get; private set; }

        /// <summary>
        /// Raised by Exit.
        /// </summary>
        public event EventHandler Exiting;

        protected virtual void Initialize()
        {
            foreach (GameComponent component in Components)
                component.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in Components)
                component.Update(gameTime);
        }

        /// <summary>
        /// Draws the drawable components over what the game has drawn.
        /// </summary>
        protected virtual void Draw(GameTime gameTime)
        {
            foreach (GameComponent component in Components)
            {
                DrawableGameComponent drawable = component as DrawableGameComponent;
                if (drawable != null)
                    drawable.Draw(gameTime);
            }
        }

        public void Exit()
        {
            exiting = true;
            if (Exiting != null)
                Exiting(this, EventArgs.Empty);
        }

        /// <summary>
        /// Initializes the game, then updates and draws it about 60 times a second in a window until
        /// Exit is called or the window is closed.
        /// </summary>
        public void Run()
        {
            Initialize();
            GameTime frameTime = new GameTime(TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60));
            using (Form window = new Form())
            {
                window.Text = GetType().Assembly.GetName().Name;
                window.ClientSize = new System.Drawing.Size(BackBufferWidth, BackBufferHeight);
                window.FormBorderStyle = FormBorderStyle.FixedSingle;
                window.KeyDown += (sender, e) => Keyboard.SetKey((Keys)e.KeyCode, true);
                window.KeyUp += (sender, e) => Keyboard.SetKey((Keys)e.KeyCode, false);
                window.FormClosed += (sender, e) => exiting = true;
                window.Show();

                Stopwatch clock = Stopwatch.StartNew();
                TimeSpan nextFrame = TimeSpan.Zero;
                while (true)
                {
                    Application.DoEvents();
                    // A fixed time step, as XNA's: Update once for each 1/60 s that has passed, then
                    // Draw once. A game that draws slowly still plays at full speed.
                    int updates = 0;
                    while (!exiting && clock.Elapsed >= nextFrame && updates < MaxUpdatesPerDraw)
                    {
                        Update(frameTime);
                        nextFrame += frameTime.ElapsedGameTime;
                        updates++;
                    }
                    if (exiting)
                        break;
                    if (updates == MaxUpdatesPerDraw)
                        nextFrame = clock.Elapsed;
                    if (updates == 0)
                    {
                        TimeSpan wait = nextFrame - clock.Elapsed;
                        if (wait > TimeSpan.Zero)
                            Thread.Sleep(wait);
                        continue;
                    }
                    Draw(frameTime);
                    using (System.Drawing.Graphics screen = window.CreateGraphics())
                        screen.DrawImageUnscaled(GraphicsDevice.backBuffer, 0, 0);
                }
            }
            UnloadContent();
        }

        public void Dispose()
        {
        }
    }
}
