// Stand-in for the Xbox services of XNA Game Studio 3.1 (Microsoft.Xna.Framework.GamerServices and
// .Storage), not the real services: no sign-in service, Guide, avatar renderer or storage device is
// rebuilt. One gamer is signed in on pad One under the login name; Guide calls complete at once, a
// message box writes itself to standard output and answers its first button; the storage device is
// the folder SavedGames in the user's home; avatars draw nothing. The game is unpaid: IsTrialMode
// answers true unless a test sets SimulateTrialMode.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        Alert
    }

    public enum GamerPresenceMode
    {
        None,
        AtMenu,
        PuzzleMode,
        PracticeMode
    }

    public enum AvatarAnimationPreset
    {
        Stand0,
        Celebrate,
        Clap,
        FemaleConfused
    }

    /// <summary>
    /// An operation that completed as it began, carrying its answer.
    /// </summary>
    class CompletedResult : IAsyncResult
    {
        internal readonly object answer;

        CompletedResult(object asyncState, object answer)
        {
            AsyncState = asyncState;
            this.answer = answer;
        }

        public object AsyncState { get; private set; }

        public WaitHandle AsyncWaitHandle
        {
            get { return new ManualResetEvent(true); }
        }

        public bool CompletedSynchronously
        {
            get { return true; }
        }

        public bool IsCompleted
        {
            get { return true; }
        }

        internal static IAsyncResult Complete(AsyncCallback callback, object asyncState, object answer)
        {
            CompletedResult result = new CompletedResult(asyncState, answer);
            // The callback runs inside Begin, before Begin returns, unlike XNA, where Begin
            // returns first and the callback follows once the operation finishes.
            if (callback != null)
                callback(result);
            return result;
        }
    }

    public static class Guide
    {
        static Guide()
        {
            // XNA starts SimulateTrialMode as false.
            SimulateTrialMode = true;
        }

        public static bool SimulateTrialMode { get; set; }

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        public static bool IsVisible
        {
            // Always false here, while in XNA it is true when the Guide is on screen.
            get { return false; }
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title);
            Console.WriteLine(text);
            Console.WriteLine("[" + string.Join("] [", buttons) + "]");
            return CompletedResult.Complete(callback, state, (int?)0);
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)((CompletedResult)result).answer;
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            string home = Environment.GetEnvironmentVariable("HOME");
            return CompletedResult.Complete(callback, state, new StorageDevice(System.IO.Path.Combine(home, "SavedGames")));
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedResult)result).answer;
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public class Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        internal Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag { get; private set; }
    }

    public class SignedInGamer : Gamer
    {
        internal SignedInGamer(string gamertag)
            : base(gamertag)
        {
            Avatar = new AvatarDescription();
            Presence = new GamerPresence();
        }

        public AvatarDescription Avatar { get; private set; }
        public GamerPresence Presence { get; private set; }

        public IAsyncResult BeginGetProfile(AsyncCallback callback, object asyncState)
        {
            return CompletedResult.Complete(callback, asyncState, new GamerProfile());
        }

        public GamerProfile EndGetProfile(IAsyncResult result)
        {
            return (GamerProfile)((CompletedResult)result).answer;
        }
    }

    /// <summary>
    /// The gamer on pad One, while signed in.
    /// </summary>
    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        readonly SignedInGamer one = new SignedInGamer(Environment.UserName);
        bool signedOut;

        internal void SignOutOrIn()
        {
            signedOut = !signedOut;
        }

        public SignedInGamer this[PlayerIndex index]
        {
            get { return index == PlayerIndex.One && !signedOut ? one : null; }
        }

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            if (!signedOut)
                yield return one;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class GamerProfile
    {
        internal GamerProfile()
        {
            GamerPicture = new Texture2D(new Bitmap(64, 64));
        }

        public Texture2D GamerPicture { get; private set; }
    }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
    }

    public class AvatarDescription
    {
    }

    public struct AvatarExpression
    {
    }

    public interface IAvatarAnimation
    {
        ReadOnlyCollection<Matrix> BoneTransforms { get; }
        AvatarExpression Expression { get; }
        void Update(TimeSpan elapsedAnimationTime, bool loop);
    }

    /// <summary>
    /// A preset animation: 71 bones turning back and forth over a two-second cycle, each preset with
    /// its own lean and swing, so that two presets give different poses.
    /// </summary>
    public class AvatarAnimation : IAvatarAnimation
    {
        const int BoneCount = 71;
        static readonly TimeSpan length = TimeSpan.FromSeconds(2);
        readonly AvatarAnimationPreset preset;
        readonly Matrix[] bones = new Matrix[BoneCount];
        TimeSpan currentPosition;

        public AvatarAnimation(AvatarAnimationPreset animationPreset)
        {
            preset = animationPreset;
            BoneTransforms = new ReadOnlyCollection<Matrix>(bones);
            CurrentPosition = TimeSpan.Zero;
        }

        public ReadOnlyCollection<Matrix> BoneTransforms { get; private set; }

        public AvatarExpression Expression
        {
            get { return new AvatarExpression(); }
        }

        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set
            {
                currentPosition = value;
                float phase = (float)(2 * Math.PI * currentPosition.Ticks / length.Ticks);
                int p = (int)preset;
                for (int i = 0; i < BoneCount; i++)
                    bones[i] = Matrix.CreateRotationX(0.2f * p + (0.1f + 0.1f * p) * (float)Math.Sin(phase + i)) * Matrix.CreateTranslation(0, 0.01f * i, 0);
            }
        }

        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan position = currentPosition + elapsedAnimationTime;
            if (position >= length)
                position = loop ? TimeSpan.FromTicks(position.Ticks % length.Ticks) : length;
            CurrentPosition = position;
        }
    }

    public class AvatarRenderer : IDisposable
    {
        public AvatarRenderer(AvatarDescription avatarDescription)
        {
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }

        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// A folder on disk.
    /// </summary>
    public class StorageDevice
    {
        readonly string folder;

        internal StorageDevice(string folder)
        {
            this.folder = folder;
        }

        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(System.IO.Path.Combine(folder, titleName));
        }
    }

    /// <summary>
    /// The title's own folder on the device, made when it is opened.
    /// </summary>
    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            System.IO.Directory.CreateDirectory(path);
            Path = path;
        }

        public string Path { get; private set; }

        public void Dispose()
        {
        }
    }
}
