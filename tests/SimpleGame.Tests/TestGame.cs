using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

// The game keeps its board and the stand-in keeps its pad in static fields: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SimpleGame.Tests
{
    /// <summary>
    /// The game as Program starts it, initialized with no window, on a fresh board and with its own
    /// home folder. The test presses the stand-in pad's keys and runs the frames; what the game
    /// prints (cues, message boxes) is kept in Printed.
    /// </summary>
    class TestGame : GameEngine, IDisposable
    {
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        static readonly GameTime frameTime = new GameTime(TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60));
        readonly TextWriter console = Console.Out;
        readonly StringWriter printed = new StringWriter();
        readonly string oldHome = Environment.GetEnvironmentVariable("HOME");
        public readonly string Home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public TestGame()
        {
            Environment.SetEnvironmentVariable("HOME", Home);
            typeof(GameEngine).GetField("gamestate", Hidden).SetValue(null, new GameState());
            typeof(Stores).GetField("device", Hidden).SetValue(null, null);
            Stores.theData = new HighScoreData();
            Console.SetOut(printed);
            Initialize();
        }

        public string Printed
        {
            get { return printed.ToString(); }
        }

        public GameState State
        {
            get { return Get<GameState>("gamestate"); }
        }

        public ArrayList Characters
        {
            get { return Get<ArrayList>("characters"); }
        }

        public string SavedTable
        {
            get { return Path.Combine(Home, "SavedGames", "SimpleGame", "highscores.xml"); }
        }

        /// <summary>
        /// A private field of GameEngine, static or not.
        /// </summary>
        public T Get<T>(string field)
        {
            return (T)typeof(GameEngine).GetField(field, Hidden).GetValue(this);
        }

        public void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
                Update(frameTime);
        }

        public void Render()
        {
            Draw(frameTime);
        }

        /// <summary>
        /// Holds the key for one frame, then lets it go for one.
        /// </summary>
        public void Press(Keys key)
        {
            Keyboard.SetKey(key, true);
            Step();
            Keyboard.SetKey(key, false);
            Step();
        }

        /// <summary>
        /// Presses and lets go between two frames: enough for the host keys, Home and End.
        /// </summary>
        public static void Tap(Keys key)
        {
            Keyboard.SetKey(key, true);
            Keyboard.SetKey(key, false);
        }

        /// <summary>
        /// Start on the title, then A on Play.
        /// </summary>
        public void StartPlay()
        {
            Press(Keys.Enter);
            Press(Keys.A);
        }

        public static StorageDevice ChooseDevice()
        {
            return Guide.EndShowStorageDeviceSelector(Guide.BeginShowStorageDeviceSelector(null, null));
        }

        public Color[] Frame()
        {
            Viewport viewport = GraphicsDevice.Viewport;
            ResolveTexture2D target = new ResolveTexture2D(GraphicsDevice, viewport.Width, viewport.Height, 1, SurfaceFormat.Color);
            GraphicsDevice.ResolveBackBuffer(target);
            Color[] pixels = new Color[viewport.Width * viewport.Height];
            target.GetData(pixels);
            return pixels;
        }

        /// <summary>
        /// Rows from the top, one digit a colour from the left.
        /// </summary>
        public void SetGrid(params string[] rows)
        {
            for (int y = 0; y < GameState.grid_height; y++)
                for (int x = 0; x < GameState.grid_width; x++)
                    State.grid[y, x] = new Node(rows[y][x] - '0');
        }

        /// <summary>
        /// Puts the player at rest in the middle of the cell.
        /// </summary>
        public void PutPlayerOn(int x, int y)
        {
            int tilew = Get<int>("tilew");
            State.spx = x * tilew + tilew / 2;
            State.spy = y * tilew + tilew / 2;
            State.spv = 0;
        }

        /// <summary>
        /// The screen point that an asteroid must cover to hit the player.
        /// </summary>
        public Point HitPoint
        {
            get { return new Point((int)State.spx + Get<int>("xoff") + 30, (int)State.spy + Get<int>("yoff") + 40); }
        }

        /// <summary>
        /// A still 20x20 sprite centred on the point.
        /// </summary>
        public Character Drop(int type, Point centre)
        {
            Character c = new Character(type);
            c.locSize = new Rectangle(centre.X - 10, centre.Y - 10, 20, 20);
            Characters.Add(c);
            return c;
        }

        public int Count(int type)
        {
            return Characters.Cast<Character>().Count(c => c.type == type);
        }

        public new void Dispose()
        {
            foreach (Keys key in Enum.GetValues(typeof(Keys)))
                Keyboard.SetKey(key, false);
            if (Gamer.SignedInGamers[PlayerIndex.One] == null)
                Tap(Keys.Home);
            if (!GamePad.GetState(PlayerIndex.One).IsConnected)
                Tap(Keys.End);
            Guide.SimulateTrialMode = true;
            Console.SetOut(console);
            Environment.SetEnvironmentVariable("HOME", oldHome);
            if (Directory.Exists(Home))
                Directory.Delete(Home, true);
        }
    }
}
