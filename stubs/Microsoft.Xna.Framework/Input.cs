// Stand-in for XNA Game Studio 3.1 (Microsoft.Xna.Framework.Input), not the real framework: there is
// no gamepad here, so pad One is driven by the window's keyboard. Enter is Start, the A and B keys are
// buttons A and B, the arrows are the D-pad and the left thumbstick. Home signs the gamer on pad One
// out or in again, End unplugs pad One or plugs it in again. The other pads are not connected.
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// Windows virtual key codes, as XNA numbers them.
    /// </summary>
    public enum Keys
    {
        Enter = 13,
        End = 35,
        Home = 36,
        Left = 37,
        Up = 38,
        Right = 39,
        Down = 40,
        A = 65,
        B = 66
    }

    public enum ButtonState
    {
        Released,
        Pressed
    }

    /// <summary>
    /// The keys held down, as the window reports them. Tests press keys through SetKey too.
    /// </summary>
    public static class Keyboard
    {
        static readonly HashSet<Keys> down = new HashSet<Keys>();

        public static void SetKey(Keys key, bool pressed)
        {
            if (!pressed)
            {
                down.Remove(key);
                return;
            }
            // Key repeat reports a held key again; only the first press is a host event.
            if (down.Add(key))
            {
                if (key == Keys.Home)
                    Gamer.SignedInGamers.SignOutOrIn();
                if (key == Keys.End)
                    GamePad.UnplugOrPlugIn();
            }
        }

        internal static ButtonState State(Keys key)
        {
            return down.Contains(key) ? ButtonState.Pressed : ButtonState.Released;
        }
    }

    public static class GamePad
    {
        static bool unplugged;

        internal static void UnplugOrPlugIn()
        {
            unplugged = !unplugged;
        }

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            if (playerIndex != PlayerIndex.One || unplugged)
                return new GamePadState();
            return new GamePadState(true);
        }
    }

    public struct GamePadState
    {
        internal GamePadState(bool isConnected)
            : this()
        {
            IsConnected = isConnected;
            Buttons = new GamePadButtons(Keyboard.State(Keys.Enter), Keyboard.State(Keys.A), Keyboard.State(Keys.B));
            DPad = new GamePadDPad(Keyboard.State(Keys.Up), Keyboard.State(Keys.Down), Keyboard.State(Keys.Left), Keyboard.State(Keys.Right));
            Vector2 stick = new Vector2((int)DPad.Right - (int)DPad.Left, (int)DPad.Up - (int)DPad.Down);
            ThumbSticks = new GamePadThumbSticks(stick);
        }

        public bool IsConnected { get; private set; }
        public GamePadButtons Buttons { get; private set; }
        public GamePadDPad DPad { get; private set; }
        public GamePadThumbSticks ThumbSticks { get; private set; }
    }

    public struct GamePadButtons
    {
        internal GamePadButtons(ButtonState start, ButtonState a, ButtonState b)
            : this()
        {
            Start = start;
            A = a;
            B = b;
        }

        public ButtonState Start { get; private set; }
        public ButtonState A { get; private set; }
        public ButtonState B { get; private set; }
    }

    public struct GamePadDPad
    {
        internal GamePadDPad(ButtonState up, ButtonState down, ButtonState left, ButtonState right)
            : this()
        {
            Up = up;
            Down = down;
            Left = left;
            Right = right;
        }

        public ButtonState Up { get; private set; }
        public ButtonState Down { get; private set; }
        public ButtonState Left { get; private set; }
        public ButtonState Right { get; private set; }
    }

    public struct GamePadThumbSticks
    {
        internal GamePadThumbSticks(Vector2 left)
            : this()
        {
            Left = left;
        }

        public Vector2 Left { get; private set; }
    }
}
