/*
 * Runs a grid-based arcade game: coloured, directed tiles fill a centred grid while a player
 * sprite moves over it under thrust and gravity, asteroids spawn from a shared character list, and
 * touching shield pickups or stars helps while an unshielded asteroid hit ends the run. Update
 * drives a screen state machine held in the static gamestate, reads one gamepad through latch
 * flags so each press acts once, tracks the signed-in gamer and builds avatar renderers once the
 * profile arrives asynchronously. Draw paints the scrolling background and then whichever screen
 * the state selects, with the avatar drawn last. Guide message boxes are queued in waiting fields
 * while another Guide screen is open and retried each Update.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;




using Microsoft.Xna.Framework.Storage;

namespace SimpleGame
{
    /// <summary>
    /// Main game class. gamestate.state selects the screen: STATE_INTRO is the title ("press
    /// start"), STATE_MENU the main menu, STATE_GAME play, STATE_QUIT_TO_MENU the pause menu and
    /// STATE_GAME_OVER the score table after a loss or the end of the trial.
    /// </summary>
    public class GameEngine : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        Texture2D backgroundTexture;
        Texture2D backfade;
        static Texture2D help;
        static Texture2D play;
        static Texture2D exit;
        static Texture2D combo_up;
        static Texture2D level_up;
        static Texture2D combo_bonus;


        static Texture2D character;
        static Texture2D spaceman;
        static Texture2D asteroid;
        static Texture2D smoke;
        static Texture2D fire;

        static Texture2D red;
        static Texture2D green;
        static Texture2D blue;
        static Texture2D yellow;
        static Texture2D black;
        static Texture2D menu;

        static Texture2D overlay;
        static Texture2D overlay2;
        static Texture2D profilepic;
        static Texture2D titlepic;
        static Texture2D buttona;
        static Texture2D buttonb;
        static Texture2D helpimg0;
        static Texture2D helpimg1;
        static Texture2D helpimg2;
        static Texture2D helpimg3;

        Rectangle viewportRect;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Viewport size in pixels, read once in LoadContent. Until then both are zero, so any
        /// layout computed before LoadContent (such as the first NewLevel) uses zeros.
        /// </summary>
        static int width, height;
        /// <summary>
        /// Pixel offsets that centre the tile grid on screen. Grid-relative positions such as
        /// gamestate.spx and spy get these added when drawn or hit-tested.
        /// </summary>
        static int xoff, yoff;
        /// <summary>
        /// Side of one square grid tile in pixels. Every grid-to-pixel conversion multiplies by it,
        /// and actionGame divides by it to find the cell under the player.
        /// </summary>
        static int tilew;
        BloomComponent bloom;
        static AvatarBlendedAnimation anim;

        SpriteFont font;
        AudioEngine audioEngine;
        public static SoundBank soundBank;
        WaveBank waveBank;
        /// <summary>
        /// When true, A pages through the help images instead of acting on the menu or game. It
        /// also stops the simulation and hides the B button hint.
        /// </summary>
        bool helpActive = false;

        /// <summary>
        /// Highlighted entry, 0 to 2, shared by the main menu and the pause menu. actionMenu moves
        /// it, and both doMenuAction methods read it.
        /// </summary>
        int menuoffset = 0;
        /// <summary>
        /// Current help image, 0 to 3. actionHelp closes help when it reaches 4, so Draw never
        /// looks up a page past 3.
        /// </summary>
        int helpPage = 0;
        static Random r = new Random();

        /// <summary>
        /// Advances by 0.1 per Update and drives every wobble and sway in Draw through Math.Sin.
        /// For example, Sin(animationClock) completes a cycle about every 63 updates.
        /// </summary>
        double animationClock = 0;

     
        /// <summary>
        /// Static so the static helpers (explode, showInfo, star) can read the player position
        /// without an instance.
        /// </summary>
        static GameState gamestate = new GameState();
        /// <summary>
        /// Two camera sets: world/proj/view place the avatar on the menu, and the *Game set places
        /// it for play. getAvatar copies them into the two renderers.
        /// </summary>
        Matrix world, proj, view, worldGame, projGame, viewGame;

        /// <summary>
        /// Index 0 is Stand0 (the resting pose), 1 Celebrate, 2 Clap, 3 FemaleConfused. The avatar
        /// helpers below pick from this array by those indexes.
        /// </summary>
        static AvatarAnimation[] avatarAnimations;
        float xval;
        float yval;
        /// <summary>
        /// Every live non-grid object: asteroids, pickups, stars, explosions, smoke, fire and info
        /// popups. Draw and updatePlayers iterate it every frame, and NewLevel replaces it with an
        /// empty list.
        /// </summary>
        static ArrayList characters = new ArrayList();
        /// <summary>
        /// Frames left before the avatar returns to Stand0. Update counts it down and restarts the
        /// resting pose when it reaches 1.
        /// </summary>
        static int animCount = 0;
        static int animCountMax = 120;

        /// <summary>
        /// Camera placement for the menu avatar, in degrees and world units. LoadContent reads it
        /// once, so changing the fields later does not move the camera.
        /// </summary>
        private const float CameraDefaultArc = 30;
        private const float CameraDefaultRotation = 0;
        private const float CameraDefaultDistance = 3;
        private float cameraArc = CameraDefaultArc;
        private float cameraRotation = CameraDefaultRotation;
        private float cameraDistance = CameraDefaultDistance;
        /// <summary>
        /// Set when the gamer in use signs out. Update then waits for A on any pad, and Draw shows
        /// the signed-out screen over everything else.
        /// </summary>
        bool pleaseSignIn = false;
        /// <summary>
        /// Recomputed every Update while a gamer is known. True while that gamer's pad is
        /// disconnected, and while true Update returns early and Draw shows the reconnect screen.
        /// </summary>
        bool pleaseConnect = false;
        SignedInGamer gamer = null;
        GamerProfile profile = null;
        AvatarRenderer avatarRenderer = null;
        AvatarRenderer avatarRendererGame = null;
        AvatarDescription avatarDescription = null;
        /// <summary>
        /// Becomes true when Start is pressed on the title screen and false again on sign-out.
        /// While true, Update polls sign-in state and tries to build the avatar each frame.
        /// </summary>
        bool hasGamer = false;

        /// <summary>
        /// Moved by the left stick and kept inside the screen by bound in actionGame. Collisions
        /// and drawing use gamestate.spx and spy instead.
        /// </summary>
        Character player = new Character(0);

        /// <summary>
        /// Adds the bloom post-process as a game component with the first preset, so it runs
        /// alongside the game's own Update and Draw.
        /// </summary>
        public GameEngine()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
                  
            this.bloom = new BloomComponent(this);
            this.bloom.settings = BloomSettings.PresetSettings[0];
            Components.Add(bloom);
            
        }

        
        /// <summary>
        /// Order matters here. base.Initialize calls LoadContent, which creates soundBank and anim.
        /// NewLevel runs before that with zero layout values and no animation yet, and the cue can
        /// only play after base.Initialize.
        /// </summary>
        protected override void Initialize()
        {
            NewLevel();

            Components.Add(new GamerServicesComponent(this));
            base.Initialize();
            soundBank.PlayCue("solo_choice");
        }

        /// <summary>
        /// A message asked for while another Guide screen was open. Update shows it once that
        /// screen has closed.
        /// </summary>
        static string waitingWarning;
        /// <summary>
        /// Same deferral as waitingWarning, but for the quit message whose button closes the game.
        /// </summary>
        string waitingQuitMessage;

        /// <summary>
        /// Static so code without a GameEngine reference can raise it. Each Update call re-enters
        /// it while waitingWarning is set, so the warning appears on the first frame the Guide is
        /// closed and is then cleared.
        /// </summary>
        public static void storageWarning(string warning)
        {
            // Only one Guide message box can be open at a time, so while any Guide screen is open
            // the warning waits for Update.
            if (Guide.IsVisible)
            {
                waitingWarning = warning;
                return;
            }
            waitingWarning = null;
            // A single "Ok" button with index 0 as the default. The nothing callback just
            // completes the asynchronous call.
            string[] buttons = { "Ok" };
            
            Guide.BeginShowMessageBox(
        "Captain Meltdown says:",
        warning, buttons, 0,
        MessageBoxIcon.Alert,
        nothing, null);
            
        }

        /// <summary>
        /// Shows one "Quit" button. Its callback, thenQuit, exits the game once the box is
        /// dismissed, so the game keeps running until then.
        /// </summary>
        public void messageBeforeQuit(string warning)
        {
            if (Guide.IsVisible)
            {
                waitingQuitMessage = warning;
                return;
            }
            waitingQuitMessage = null;
            string[] buttons = { "Quit" };

            Guide.BeginShowMessageBox(
        "Captain Meltdown says:",
        warning, buttons, 0,
        MessageBoxIcon.Alert,
        thenQuit, null);

        }

        /// <summary>
        /// Ends the message box call so the Guide can be reused. The result is ignored.
        /// </summary>
        public static void nothing(IAsyncResult result)
        {
            Guide.EndShowMessageBox(result);

        }

        /// <summary>
        /// Completes the quit message box and then closes the game.
        /// </summary>
        public void thenQuit(IAsyncResult result)
        {
            Guide.EndShowMessageBox(result);
            Exit();

        }

        /// <summary>
        /// Callback for the storage selector opened on the title screen. It hands the chosen device
        /// to Stores only when the selector finished, so nothing touches storage before then.
        /// </summary>
        public static void processStorage(IAsyncResult result)
        {

            if ((result != null) && (result.IsCompleted))
            {
                StorageDevice device = Guide.EndShowStorageDeviceSelector(result);
                Stores.Initialize(device);
            }



        }

         /// <summary>
         /// Loads every texture, the audio banks and the font, then derives the grid layout and the
         /// avatar camera matrices from the viewport. Much of this state is static and used by
         /// static helpers, so it must exist before any of them run.
         /// </summary>
         protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            backgroundTexture = Content.Load<Texture2D>("sprites\\Background");

            backfade = Content.Load<Texture2D>("sprites\\backfade");
            character = Content.Load<Texture2D>("sprites\\character");
            red = Content.Load<Texture2D>("sprites\\red");
            green = Content.Load<Texture2D>("sprites\\green");
            blue = Content.Load<Texture2D>("sprites\\blue");
            yellow = Content.Load<Texture2D>("sprites\\yellow");
            black = Content.Load<Texture2D>("sprites\\black");

            overlay = Content.Load<Texture2D>("sprites\\acorns");
            overlay2 = Content.Load<Texture2D>("sprites\\leaves");


            titlepic = Content.Load<Texture2D>("sprites\\title");
            menu = Content.Load<Texture2D>("sprites\\menu");
            buttona = Content.Load<Texture2D>("sprites\\buttona");
            buttonb = Content.Load<Texture2D>("sprites\\buttonb");
            


            spaceman = Content.Load<Texture2D>("sprites\\spaceman");
            asteroid = Content.Load<Texture2D>("sprites\\asteroid");
            smoke = Content.Load<Texture2D>("sprites\\smoke");
            fire = Content.Load<Texture2D>("sprites\\fireball");


            combo_up = Content.Load<Texture2D>("sprites\\combo_up");
             level_up  = Content.Load<Texture2D>("sprites\\level_up");
            combo_bonus = Content.Load<Texture2D>("sprites\\combo_bonus");

            help = Content.Load<Texture2D>("sprites\\help");
            play = Content.Load<Texture2D>("sprites\\play");
            exit = Content.Load<Texture2D>("sprites\\quit");


            helpimg0 = Content.Load<Texture2D>("sprites\\help_0");
            helpimg1 = Content.Load<Texture2D>("sprites\\help_1");
            helpimg2 = Content.Load<Texture2D>("sprites\\help_2");
            helpimg3 = Content.Load<Texture2D>("sprites\\help_3");

            // The audio engine, wave bank and sound bank are loaded from fixed paths. soundBank is
            // public and static so other code can play cues by name; Update pumps audioEngine each
            // frame.
            audioEngine = new AudioEngine("Content\\audio\\audio.xgs");
         
            waveBank = new WaveBank(audioEngine, "Content\\audio\\audio.xwb");
            soundBank = new SoundBank(audioEngine, "Content\\audio\\audio.xsb");

            font = Content.Load<SpriteFont>("fonts\\font");

            width = graphics.GraphicsDevice.Viewport.Width;
            height = graphics.GraphicsDevice.Viewport.Height;

            // The grid takes about 80% of the screen width, split evenly between the columns.
            // Integer division drops the remainder before the multiply: a width of 1366 gives
            // 13*80 = 1040, not 1092.
            tilew = (width/100 * 80) / GameState.grid_width;

            // Centres the grid. For example, a 1280-wide screen with 960 pixels of tiles gives
            // xoff = 160; yoff does the same vertically.
            xoff = (width - (tilew * GameState.grid_width)) / 2;
            yoff = (height - (tilew * GameState.grid_height)) / 2;
            viewportRect = new Rectangle(0, 0, width, height);

            // Menu camera: it sits cameraDistance units out on Z looking at a point one unit up.
            // It is then tilted by cameraArc about X, turned by cameraRotation about Y, and
            // shifted 1.3 units along X.
            Matrix viewMatrix0 = Matrix.CreateLookAt(new Vector3(0, 0, cameraDistance), new Vector3(0, 1, 0), Vector3.Up);

            // Turns the menu avatar 115 degrees about Y and draws it at half size.
            world = Matrix.CreateRotationY(MathHelper.ToRadians(115))
                * Matrix.CreateScale(0.5f);
            proj = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, GraphicsDevice.Viewport.AspectRatio, 0.01f, 200.0f);

            view = (Matrix.CreateRotationY(MathHelper.ToRadians(cameraRotation))) * (Matrix.CreateRotationX(MathHelper.ToRadians(cameraArc))) * viewMatrix0 * Matrix.CreateTranslation(1.3f, 0f, 0);
            

            Matrix viewMatrix = Matrix.CreateLookAt(new Vector3(0, 0, cameraDistance), new Vector3(0, 1, 0), Vector3.Up);

            // The in-game avatar is tipped 90 degrees about X, drawn at a quarter size and raised
            // one unit. Its camera applies zero extra rotation to the plain look-at view.
            worldGame = Matrix.CreateRotationX(MathHelper.ToRadians(90))
                * Matrix.CreateScale(0.25f)
                * Matrix.CreateTranslation(0,1,0);
            projGame = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, GraphicsDevice.Viewport.AspectRatio, 0.01f, 200.0f);

            viewGame = (Matrix.CreateRotationY(MathHelper.ToRadians(0)))
                * (Matrix.CreateRotationX(MathHelper.ToRadians(0))) * viewMatrix;
            

            // Builds the four preset animations indexed by the avatar helpers and starts the blend
            // on Stand0.
            avatarAnimations = new AvatarAnimation[4];
            avatarAnimations[0] = new AvatarAnimation(AvatarAnimationPreset.Stand0);
            avatarAnimations[1] = new AvatarAnimation(AvatarAnimationPreset.Celebrate);
            avatarAnimations[2] = new AvatarAnimation(AvatarAnimationPreset.Clap);
            avatarAnimations[3] = new AvatarAnimation(AvatarAnimationPreset.FemaleConfused);

            anim = new AvatarBlendedAnimation(avatarAnimations[0]);
               
   

            base.LoadContent();
        }

        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Starts a run: it asks gamestate to re-randomise the grid for the current difficulty,
        /// empties the character list and zeroes level, score, combo bonus and shields. The player
        /// starts at the screen centre in grid-relative coordinates; for example, width 1280 and
        /// xoff 160 give spx = 480.
        /// </summary>
        protected void NewLevel()
        {
            // Called before the board reset so the avatar celebrates. On the very first call anim
            // is still null and only the timer is set.
            avatarDance();

            gamestate.randomize(gamestate.dificulty);
            characters = new ArrayList();
            

            gamestate.spx = width/2 - xoff;
            gamestate.spy = height/2 - yoff;

            gamestate.level = 0;
            gamestate.score = 0;
            gamestate.combo_bonus = 0;
            gamestate.shields = 0;
        }


        /* avatar stuff */
        private void processGamer(IAsyncResult result)
        {
            if (gamer != null)
            {
                profile = gamer.EndGetProfile(result);
                profilepic = profile.GamerPicture;
            }
        }

        /// <summary>
        /// Plays Celebrate for animCountMax frames (120 updates), after which Update returns to
        /// Stand0. It returns early when anim is not yet created.
        /// </summary>
        static public void avatarDance()
        {
            animCount = animCountMax;
            if (anim == null)
                return;

            anim.Play(avatarAnimations[1]);
        }

        /// <summary>
        /// Plays Clap for 120 updates. Unlike avatarDance it calls anim directly, so it relies on
        /// LoadContent having run.
        /// </summary>
        static public void avatarClap()
        {
            animCount = animCountMax;
            anim.Play(avatarAnimations[2]);
        }

        /// <summary>
        /// Uses the same Clap animation and 120-update timer as avatarClap.
        /// </summary>
        private void avatarWalk()
        {
            animCount = animCountMax;
            anim.Play(avatarAnimations[2]);
        }


        /// <summary>
        /// Plays FemaleConfused for three times the usual span, 360 updates, before the resting
        /// pose resumes. getAvatar calls it when the avatar first appears.
        /// </summary>
        private void avatarIdle()
        {
            animCount = animCountMax * 3;
            anim.Play(avatarAnimations[3]);
        }

       

        /// <summary>
        /// Scans pads One to Four in that order. The first connected pad with Start down becomes
        /// the controlling pad, which is the only place pad is set.
        /// </summary>
        protected bool getStartFromAnyPad()
        {
           
             GamePadState state = GamePad.GetState(PlayerIndex.One);
             if (state.IsConnected)
             {
                 if (GamePad.GetState(PlayerIndex.One).Buttons.Start == ButtonState.Pressed)
                 {
                     pad = PlayerIndex.One;
                     return true;
                 }
             }
             state = GamePad.GetState(PlayerIndex.Two);
             if (state.IsConnected)
             {
                if (GamePad.GetState(PlayerIndex.Two).Buttons.Start == ButtonState.Pressed)
                {
                    pad = PlayerIndex.Two;
                    return true;
                }
            }
            state = GamePad.GetState(PlayerIndex.Three);
            if (state.IsConnected)
            {
                if (GamePad.GetState(PlayerIndex.Three).Buttons.Start == ButtonState.Pressed)
                {
                    pad = PlayerIndex.Three;
                    return true;
                }
            }
            state = GamePad.GetState(PlayerIndex.Four);
            if (state.IsConnected)
            {
                if (GamePad.GetState(PlayerIndex.Four).Buttons.Start == ButtonState.Pressed)
                {
                    pad = PlayerIndex.Four;
                    return true;
                }
            }
            return false;
        }

       
        /// <summary>
        /// Same scan as getStartFromAnyPad but for A, and it leaves pad unchanged. It is used only
        /// to dismiss the signed-out screen, so any pad can do it.
        /// </summary>
        protected bool getAFromAnyPad()
        {

            GamePadState state = GamePad.GetState(PlayerIndex.One);
            if (state.IsConnected)
            {
                if (GamePad.GetState(PlayerIndex.One).Buttons.A == ButtonState.Pressed)
                {
                  
                    return true;
                }
            }
            state = GamePad.GetState(PlayerIndex.Two);
            if (state.IsConnected)
            {
                if (GamePad.GetState(PlayerIndex.Two).Buttons.A == ButtonState.Pressed)
                {
                    
                    return true;
                }
            }
            state = GamePad.GetState(PlayerIndex.Three);
            if (state.IsConnected)
            {
                if (GamePad.GetState(PlayerIndex.Three).Buttons.A == ButtonState.Pressed)
                {
                    
                    return true;
                }
            }
            state = GamePad.GetState(PlayerIndex.Four);
            if (state.IsConnected)
            {
                if (GamePad.GetState(PlayerIndex.Four).Buttons.A == ButtonState.Pressed)
                {
                    
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Controlling pad chosen on the title screen. All in-game and menu input reads only this
        /// pad.
        /// </summary>
        PlayerIndex pad;

        /// <summary>
        /// Called each Update while hasGamer is true. It first drops a gamer who is no longer
        /// signed in, then flags a disconnected pad, then picks up the gamer on pad and requests
        /// the profile asynchronously.
        /// </summary>
        protected void getGamerDetails()
        {

            {
                if (gamer != null)
                {
                    bool stillSignedIn = false;
                    // Compares by reference with the current sign-in list, so the same person
                    // signing out and back in still counts as gone.
                    foreach (SignedInGamer g in Gamer.SignedInGamers)
                    {
                        if (g == gamer)
                            stillSignedIn = true;

                    }

                    if (stillSignedIn == false)
                    {
                        // Full reset of the player identity: renderers are disposed before being
                        // dropped, and hasGamer turns off so polling stops until Start is pressed
                        // again on the title screen.
                        gamer = null;
                        profile = null;
                        profilepic = null;
                        if (avatarRenderer != null)
                            avatarRenderer.Dispose();
                        if (avatarRendererGame != null)
                            avatarRendererGame.Dispose();
                        avatarRenderer = null;
                        avatarRendererGame = null;
                        avatarDescription = null;
                        pleaseSignIn = true;
                        hasGamer = false;
                        return;
                    }

                }

                if (gamer != null && GamePad.GetState(pad).IsConnected == false)
                    pleaseConnect = true;
                else
                    pleaseConnect = false;


                // Runs once per sign-in. Once gamer is set, it is not fetched again; if nobody is
                // signed in on pad the lookup gives null and is retried next frame.
                if (gamer == null && hasGamer == true)
                {
                    gamer = Gamer.SignedInGamers[pad];
                    if (gamer != null)
                    {
                        AsyncCallback asyncCallback = new AsyncCallback(processGamer);
                        try
                        {
                            // The profile arrives later in processGamer. If starting the request
                            // throws, every gamer-related field is cleared so a later frame can
                            // retry from scratch.
                            gamer.BeginGetProfile(asyncCallback, gamer);
                        }
                        catch (Exception e)
                        {
                            e.ToString();
                            gamer = null;
                            profilepic = null;
                            avatarRenderer = null;
                            avatarDescription = null;
                            profile = null;
                        }
                       
                    }
                }



            }
            
        }


        /// <summary>
        /// Builds the avatar renderers once: it needs the profile from processGamer, no existing
        /// description and an avatar on the gamer. Two renderers share one description but get the
        /// menu and game camera sets respectively.
        /// </summary>
        protected void getAvatar()
        {
            if (profile != null && avatarDescription == null && gamer.Avatar != null)
            {
                try
                {
                    avatarDescription = gamer.Avatar;
                    avatarRenderer = new AvatarRenderer(avatarDescription);
                    avatarRendererGame = new AvatarRenderer(avatarDescription);
                    
                    avatarRenderer.World = world;
                    avatarRenderer.Projection = proj;
                    avatarRenderer.View = view;

                    avatarRendererGame.World = worldGame;
                    avatarRendererGame.Projection = projGame;
                    avatarRendererGame.View = viewGame;

                    avatarIdle();

                }
                catch (Exception e)
                {
                    // On failure the description is cleared, so the next Update tries again.
                    e.ToString();
                    avatarDescription = null;
                    avatarRenderer = null;
                }
            }
        }


        /// <summary>
        /// Order per frame: audio, waiting messages, trial limit, play simulation, sign-in
        /// bookkeeping, avatar animation, and then the input for the current screen.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // The XACT audio engine must be pumped every frame for cues to progress.
            audioEngine.Update();

            // Retries queued Guide messages; each call either shows the box or leaves the text
            // queued while the Guide is still open.
            if (waitingWarning != null)
                storageWarning(waitingWarning);
            if (waitingQuitMessage != null)
                messageBeforeQuit(waitingQuitMessage);

            // Ends a trial run past 1200 points while the state value is 1: the score is saved,
            // the state value becomes 6 and the end-of-trial message is shown or queued. Returning
            // early skips input, avatar and base.Update for that frame.
            if (Guide.IsTrialMode == true && gamestate.score > 1200 && gamestate.state == 1)
            {
                saveHighScoreNow();
                gamestate.state = 6;
                storageWarning("Thanks for trying out Meltdown Moon. You've got to the end of this trial, if you liked playing, please consider buying Meltdown Moon. \n\n Thanks for playing!\n\nr.b.l.n");
                return;
            }

            // The simulation steps only in play while help is closed. The pause menu
            // freezes the board.
            if (gamestate.state == GameState.STATE_GAME && helpActive == false)
            {
                updatePlayers(gameTime);
            }

            // Both calls are gated on hasGamer, so nothing about sign-in is polled until Start has
            // been pressed on the title screen.
            if (hasGamer == true)
                getGamerDetails();

            if (hasGamer == true)
                getAvatar();


            if (anim != null)
            {

                // Countdown set by the avatar helpers. When it reaches 1 the resting pose is
                // restarted. For example, after avatarDance sets 120 this happens 119 updates
                // later, and the counter then stays at 0.
                if (animCount > 0)
                    animCount--;

                if (animCount == 1)
                    anim.Play(avatarAnimations[0]);


                anim.Update(gameTime.ElapsedGameTime, true);
            }

            // Signed-out screen: only A on any pad is read, which returns to the title; all menu
            // and game handling is skipped, though components and the clock still advance.
            if (pleaseSignIn == true)
            {
                if (getAFromAnyPad() == true)
                {
                    gamestate.state = GameState.STATE_INTRO;
                    pleaseSignIn = false;
                }
                base.Update(gameTime);

                animationClock += 0.1;

                return;
            }

            if (gamestate.state == GameState.STATE_INTRO)
            {
                // Start on any pad chooses the controlling pad, opens the storage selector
                // (finished later by processStorage), moves to the main menu and turns on gamer
                // tracking.
                if (getStartFromAnyPad() == true)
                {
                    soundBank.PlayCue("meltdownmoon");
                    AsyncCallback storageCallback = new AsyncCallback(processStorage);

                    Guide.BeginShowStorageDeviceSelector(storageCallback, null);


                    gamestate.state = GameState.STATE_MENU;
                    hasGamer = true;
				}
				if (gamer != null)
				{
					gamer.Presence.PresenceMode = GamerPresenceMode.None;
				}

                base.Update(gameTime);

                animationClock += 0.1;
                return;
            }


            // Returns before base.Update and the clock advance, so components and animations hold
            // until getGamerDetails sees the pad connected again.
            if (pleaseConnect == true)
            {
              
                return;
            }


            // Edge detection for menu buttons: a press of A or Start counts once, and the latch
            // re-arms only after Start, A and B are all released. Holding a button therefore fires
            // one action, not one per frame.
            bool startPressed = false;
            bool aPressed = false;
            if (reset_menu == true)
            {
                if (GamePad.GetState(pad).Buttons.A == ButtonState.Pressed)
                {
                    aPressed = true;
                    reset_menu = false;
                }

                if (GamePad.GetState(pad).Buttons.Start == ButtonState.Pressed)
                {
                    startPressed = true;
                    reset_menu = false;
                }
            }
            else
            {
                if (GamePad.GetState(pad).Buttons.Start != ButtonState.Pressed)
                {
                    if (GamePad.GetState(pad).Buttons.A != ButtonState.Pressed)
                    {
                        if (GamePad.GetState(pad).Buttons.B != ButtonState.Pressed)
                        {
                            reset_menu = true;
                        }
                    }

                }
            }

            


            // On the score screen only Start is read; it returns to the main menu without
            // resetting the board, and the next Play calls NewLevel.
            if (gamestate.state == GameState.STATE_GAME_OVER)
            {
                if (startPressed == true)
                {
                    gamestate.state = GameState.STATE_MENU;
                }
            }
            else if (gamestate.state == GameState.STATE_GAME)
            {
                // Pausing is refused while help is open, so Start cannot stack the pause menu over
                // the help pages.
                if (helpActive == false)
                {
                    if (startPressed == true)
                    {
                        soundBank.PlayCue("game paused");
                        gamestate.state = GameState.STATE_QUIT_TO_MENU;
                    }
                }

                // Runs every frame in play, including while help is open, where it only pages
                // through help.
                actionGame(gameTime);

				if (gamer != null)
				{
					if (gamestate.dificulty == GameState.MODE_EASY)
						gamer.Presence.PresenceMode = GamerPresenceMode.PuzzleMode;
					if (gamestate.dificulty == GameState.MODE_HARD)
						gamer.Presence.PresenceMode = GamerPresenceMode.PracticeMode;
				}

            }
            else if (gamestate.state == GameState.STATE_MENU)
            {
                // actionMenu returns true while help is open, so A goes to the help pages rather
                // than the selected entry. Max 3 limits menuoffset to 0 to 2.
                if (actionMenu(3) == false)
                {
                    if (aPressed == true)
                    {
                       
                        doMenuAction();
                        
                    }

					if (gamer != null)
						gamer.Presence.PresenceMode = GamerPresenceMode.AtMenu;
                }
            }
            else if (gamestate.state == GameState.STATE_QUIT_TO_MENU)
            {
                
                // The pause menu uses the same three-entry navigation; A applies the pause action.
                if (actionMenu(3) == false)
                {
                    if (aPressed == true)
                    {
                        doMenuActionInGame();

                    }
                    
                }
            }

            

            // Lets the bloom and gamer services components update before the wobble clock
            // advances.
            base.Update(gameTime);

            animationClock += 0.1;
        }


        /// <summary>
        /// Adds a star pickup to the given list rather than to characters, so updatePlayers can
        /// call it while iterating. Its X is random within the grid, skipping one tile at each
        /// side, and it starts 60 pixels above the top edge.
        /// </summary>
        static public void star(ArrayList inhere)
        {
           

            Character my_star = new Character(Character.TYPE_STAR);

            my_star.locSize.Width = 30;
            my_star.locSize.Height = 30;
            my_star.locSize.X = r.Next((GameState.grid_width-2 ) * tilew) + xoff + tilew;
            my_star.locSize.Y = -60;
            my_star.speed = new Vector2(3, 0);
            my_star.rotspeed = 0.1f;

            inhere.Add(my_star);
        }

        /// <summary>
        /// Adds a shield pickup straight into characters at a random X across the full grid width,
        /// 60 pixels above the top.
        /// </summary>
        static public void fuel()
        {
            Random random = new Random();

            Character my_fuel = new Character(Character.TYPE_SHIELD);

            my_fuel.locSize.Width = 30;
            my_fuel.locSize.Height = 30;
            my_fuel.locSize.X = random.Next(GameState.grid_width * tilew)+xoff;
            my_fuel.locSize.Y = -60;
            my_fuel.speed = new Vector2(1, 0);
            my_fuel.rotspeed = 0.1f;

            characters.Add(my_fuel);
        }

        /// <summary>
        /// Spawns a stationary blast three tiles wide near the player's grid-relative position.
        /// While it lives, updatePlayers emits fire from it and removes any asteroid whose centre
        /// lies inside its rectangle.
        /// </summary>
        static public void explode(ArrayList inhere)
        {
            Character my_explosion = new Character(Character.TYPE_EXPLODE);

            my_explosion.locSize.Width = tilew*3;
            my_explosion.locSize.Height = tilew*3;
            my_explosion.locSize.X = (int)gamestate.spx + my_explosion.locSize.Width / 2 - 30;
            my_explosion.locSize.Y = (int)gamestate.spy + my_explosion.locSize.Width / 2 - 40;
            my_explosion.speed = new Vector2(0, 0);
            my_explosion.rotspeed = 0.1f;
            my_explosion.shrink = 1;

            inhere.Add(my_explosion);
        }

        /// <summary>
        /// Pops up a level or combo notice at the player's position, sized at half the combo_bonus
        /// texture whatever type is passed. Level notices get the level cue and speed (2,0); every
        /// other type gets the combo cue and speed (-2,0).
        /// </summary>
        static public void showInfo(int type)
        {
            Character my_info = new Character(type);

            my_info.locSize.Width = combo_bonus.Width/2;
            my_info.locSize.Height = combo_bonus.Height/2;
            my_info.locSize.X = (int)gamestate.spx;
            my_info.locSize.Y = (int)gamestate.spy;

            if (type == Character.TYPE_LEVEL)
            {
                soundBank.PlayCue("level up");
                my_info.speed = new Vector2(2, 0);
            }
            else
            {
                soundBank.PlayCue("combo");
                my_info.speed = new Vector2(-2, 0);
            }

            my_info.rotspeed = 0.001f;
          
            characters.Add(my_info);
        }



        /// <summary>
        /// One simulation step: it scans every character for pickups, explosions, star and asteroid
        /// hits, smoke and expiry, then emits thrust flame and spawns at most one asteroid. Skipped
        /// while any Guide screen is open.
        /// </summary>
        protected void updatePlayers(GameTime gameTime)
        {
            if (Guide.IsVisible)
                return;

            Random r = new Random();

            // Changes are staged here and applied after the loop, because changing an ArrayList
            // during foreach throws InvalidOperationException.
            ArrayList removing = new ArrayList();
            ArrayList adding = new ArrayList();


            // Counted before removals or spawns this frame, so an asteroid destroyed now still
            // counts against the spawn limit below.
            int count_of_bad = 0;
            foreach (Character c in characters)
            {
                if (c.type == Character.TYPE_BAD)
                    count_of_bad++;

                if (c.type == Character.TYPE_SHIELD)
                {
                    // The player's hit box is 60 by 80 pixels around the screen position, matching
                    // where drawPlayers draws the player. A pickup counts when its centre falls
                    // inside, and shields stop at 3.
                    if(new Rectangle( (int)gamestate.spx + xoff - 30, (int)gamestate.spy + yoff - 40, 60, 80).Contains(c.locSize.Center))
					{
						removing.Add(c);
						soundBank.PlayCue("good");
						gamestate.shields++;
						if (gamestate.shields > 3 )
							gamestate.shields = 3;
					}
                }


                if (c.type == Character.TYPE_EXPLODE)
                {
                    // Each live explosion emits one fire particle per frame, sized up to half the
                    // blast width, with each velocity component random in -5 to 4.
                    Character my_fire = new Character(Character.TYPE_FIRE);


                    my_fire.locSize.Width = r.Next(c.locSize.Width / 2);
                    my_fire.locSize.Height = my_fire.locSize.Width;
                    my_fire.locSize.X = c.locSize.X  + c.locSize.Width / 2 - my_fire.locSize.Width;
                    my_fire.locSize.Y = c.locSize.Y  + c.locSize.Width / 2 - my_fire.locSize.Width;
                    my_fire.speed = new Vector2(r.Next(10) - 5, r.Next(10) - 5);
                    my_fire.rotspeed = 0.5f;
                    my_fire.shrink = 1;
                    my_fire.decay = 1;

                    adding.Add(my_fire);

                    // Any asteroid with its centre inside the blast is removed. If several blasts
                    // cover it, it is queued more than once, and the later Remove calls find
                    // nothing.
                    foreach (Character bad in characters)
                    {
                        if (bad.type == Character.TYPE_BAD)
                        {
                            if (c.locSize.Contains(bad.locSize.Center))
                                removing.Add(bad);
                        }

                    }
                }


                if (c.type == Character.TYPE_STAR)
                {

                    // Touching a star sets off an explosion at the player, clearing nearby
                    // asteroids.
                    if (new Rectangle((int)gamestate.spx + xoff - 30, (int)gamestate.spy + yoff - 40, 60, 80).Contains(c.locSize.Center))
                    {
						soundBank.PlayCue("excelent");
                        removing.Add(c);
                        explode(adding);
                    }
                }
                    
                
                
                if (c.type == Character.TYPE_BAD)
                {
                    // An asteroid hits when it covers the bottom-right corner of the player box. A
                    // shield absorbs the hit and triggers an explosion. With no shield the score
                    // is saved and the run ends, once even when several asteroids hit together.
                    if (c.locSize.Contains(new Point((int)gamestate.spx + xoff + 30, (int)gamestate.spy + yoff + 40)))
                    {
                        if (gamestate.shields > 0)
                        {
                            gamestate.shields--;
                            explode(adding);
                            removing.Add(c);
                        }
                        else if (gamestate.state == GameState.STATE_GAME)
                        {

                            saveHighScoreNow();
                            gamestate.state = GameState.STATE_GAME_OVER;
                            
                        }
                    }
                }

                // Every tenth frame of an asteroid's age it leaves a smoke puff moving at half its
                // speed, and has a 1 in 200 chance to spawn a star.
                if (c.type == Character.TYPE_BAD && c.age % 10 == 0)
                {

                    if (r.Next(200) == 0)
                    {
                        star(adding);
                    }
                    
                    Character my_smoke = new Character(Character.TYPE_SMOKE);

                    my_smoke.locSize.X = c.locSize.X;
                    my_smoke.locSize.Y = c.locSize.Y;
                    my_smoke.speed = c.speed/2;

                    my_smoke.rotspeed = c.rotspeed;
                    my_smoke.shrink = 1;
                    my_smoke.decay = 1;
                    adding.Add(my_smoke);
                }


                // Each character advances itself; a true result means it is done and is removed
                // after the loop.
                if (c.update(width, height) == true)
                {
                    removing.Add(c);
                }

               
            }

				
            // Make fire particles as we are flying. 
			if (gamestate.flying == 1)
			{
				// Flame starts slightly right of and below the player centre, up to 29 pixels
				// wide, with X speed 2 to 4 and Y speed -2 to 1.
				Character my_fire = new Character(Character.TYPE_FIRE);

				my_fire.locSize.Width = r.Next(30);
				my_fire.locSize.Height = my_fire.locSize.Width;
				my_fire.locSize.X = (int)gamestate.spx + 10 + xoff;
				my_fire.locSize.Y = (int)gamestate.spy + 20 + yoff;
				my_fire.speed = new Vector2(2 + r.Next(3), r.Next(4) - 2);
				my_fire.rotspeed = 0.5f;
				my_fire.shrink = 1;
				my_fire.decay = 1;
				adding.Add(my_fire);
            }




            foreach (Character c in removing)
            {
                characters.Remove(c);
            }

            foreach (Character c in adding)
            {
                characters.Add(c);
            }

            // Target asteroid count is level + 1 minus a third of the combo bonus, clamped to 1
            // through 20. For example, level 4 with combo_bonus 6 gives 5 - 2 = 3. At most one new
            // asteroid is added per frame until the count is reached.
            if (count_of_bad < Math.Min(20, Math.Max(gamestate.level + 1 - (gamestate.combo_bonus / 3), 1)))
            {
                Character my_character = new Character(Character.TYPE_BAD);

                characters.Add(my_character);
                my_character.randomiseLocation(width, height);
            }



        }
        /// <summary>
        /// Records the current level and score under the gamertag, or "Guest" when nobody is signed
        /// in. Stores returns the table row the score took or -1, and drawFailToMenu highlights
        /// that row.
        /// </summary>
        private void saveHighScoreNow()
        {
            string who = "Guest";
            if (gamer != null)
                who = gamer.Gamertag;

            whichScore = Stores.SaveHighScore(who, gamestate.level, gamestate.score);

            if (whichScore != -1)
            {
                soundBank.PlayCue("highscore");
            }
        }


        /// <summary>
        /// An unfocused option is drawn at a third of its size. A focused one is full size and
        /// rocks gently with animationClock.
        /// </summary>
        private void drawOption(SpriteBatch sb, Texture2D tex, bool focus, int x, int y)
        {
            // For example, with animationClock at 7.85 the focused tilt is Sin(1.57)/8, about
            // 0.125 radians, which is the largest tilt reached.
            float scale = 1.0f;

            if (focus == false)
            {
                scale = 1f / 3;
            }
           
            // The origin is the texture centre, so x and y position the option's centre and
            // scaling shrinks it about that point.
            sb.Draw(tex, new Vector2(x, y), null, Color.WhiteSmoke, focus ? (float)Math.Sin(animationClock/5) / 8 : 0, new Vector2(tex.Width/2, tex.Height/2), scale, SpriteEffects.None, 0f);
           
            
        }

        /// <summary>
        /// Row index of the last saved high score, or -1 when the score did not make the table.
        /// </summary>
        int whichScore = -1;

        /// <summary>
        /// Latch for the stick, D-pad and A/B in menus, help and play. An action clears it, and it
        /// is re-armed only when the relevant inputs are released, so holding a control does not
        /// repeat.
        /// </summary>
        bool reset = true;
        /// <summary>
        /// Separate latch for A and Start as read in Update, so menu confirmation and pausing do
        /// not interfere with the stick latch above.
        /// </summary>
        bool reset_menu = true;

        /// <summary>
        /// Paints the scrolling background, overlays and cursor first. A full-screen notice for
        /// sign-out, all levels clear or a missing controller takes priority and returns early.
        /// Otherwise it draws the screen for the current state, then any help page, then the
        /// avatar.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);


            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            // Advances one pixel per Draw. Two copies of the background, one viewport width apart,
            // tile it seamlessly. For example, with width 1280 and a slip of 1300, one copy is
            // offset 20 and the other -1260.
            backgroundSlip++;

            Rectangle source = new Rectangle(viewportRect.X, viewportRect.Y, viewportRect.Width, viewportRect.Height);
            source.Offset(backgroundSlip % source.Width, 0);
            spriteBatch.Draw(backgroundTexture, source, Color.White);

            source.Offset(-source.Width, 0);
            spriteBatch.Draw(backgroundTexture, source, Color.White);


            // The two side overlays are drawn at half size and sway horizontally by up to 10
            // pixels at different rates.
            spriteBatch.Draw(overlay2, new Rectangle(width - overlay2.Width / 2 - (int)( Math.Sin(animationClock/20) * 10) , (height - overlay2.Height / 2) / 2, overlay2.Width / 2, overlay2.Height / 2), Color.White);
            spriteBatch.Draw(overlay, new Rectangle(20 + (int)(Math.Sin(animationClock/10)*10), (height - overlay.Height / 2) / 2, overlay.Width / 2, overlay.Height / 2), Color.White);



            // fade inside
            spriteBatch.Draw(backfade, viewportRect, Color.White);


            // Marker on the selected grid cell, spinning back and forth with the clock. The origin
            // is given as (tilew, tilew) in texture pixels.
            spriteBatch.Draw(character, new Vector2(gamestate.x * tilew + xoff + tilew / 2, gamestate.y * tilew + yoff + tilew / 2), null, Color.WhiteSmoke, 
                (float)Math.Sin(animationClock/10), new Vector2(tilew, tilew), 1f, SpriteEffects.None, 0f);


            // Sign-out notice with an A button hint; it returns before any game screen, help page
            // or avatar is drawn.
            if (pleaseSignIn == true)
            {
                int shorterSide = height;
                spriteBatch.Draw(menu, new Rectangle((width - shorterSide) / 2, (height - shorterSide) / 2, shorterSide, shorterSide), Color.White);
                string str = "You have signed out.";

                spriteBatch.DrawString(font, str, new Vector2((width - font.MeasureString(str).X) / 2, height / 2), Color.White);


                spriteBatch.Draw(buttona, new Rectangle((width - 60) / 2, yoff + (GameState.grid_height * tilew) + 10 + 3, 60, 60), Color.White);

                spriteBatch.End();


                base.Draw(gameTime);
                return;
            }

            // Shown whenever gamestate.clear is set, whatever the state. doMenuAction clears the
            // flag on the next A in the menu.
            if( gamestate.clear == true)
            {
                int shorterSide = height;
                spriteBatch.Draw(menu, new Rectangle((width - shorterSide) / 2, (height - shorterSide) / 2, shorterSide, shorterSide), Color.White);
                string str = "All levels clear!";

                spriteBatch.DrawString(font, str, new Vector2((width - font.MeasureString(str).X) / 2, height / 2), Color.White);


                spriteBatch.End();


                base.Draw(gameTime);
                return;
            }


            if (pleaseConnect == true)
            {
                int shorterSide = height;
                spriteBatch.Draw(menu, new Rectangle((width - shorterSide) / 2, (height - shorterSide) / 2, shorterSide, shorterSide), Color.White);
                string str = "Please connect controller.";

                spriteBatch.DrawString(font, str, new Vector2((width - font.MeasureString(str).X) / 2, height / 2), Color.White);

                spriteBatch.End();
                base.Draw(gameTime);
                return;
            }
            // Game over keeps the frozen board visible behind the score table.
            if (gamestate.state == GameState.STATE_GAME_OVER)
            {

                drawGame();

                drawFailToMenu();

            }
            else if (gamestate.state == GameState.STATE_GAME || gamestate.state == GameState.STATE_QUIT_TO_MENU)
            {
                drawGame();
                if (gamestate.state == GameState.STATE_QUIT_TO_MENU)
                {
                    drawQuitToMenu();
                }
            }
            else if (gamestate.state == GameState.STATE_MENU && helpActive == false)
            {
                // Menu panel is a square 80 percent of the screen height, centred, with the three
                // options stepped diagonally down-left.
                int shorterSide = height*80/100;
                spriteBatch.Draw(menu, new Rectangle((width - shorterSide) / 2, (height - shorterSide) / 2, shorterSide, shorterSide), Color.White);


                if (profilepic != null)
                {
                    // The 64-pixel gamer picture sits centred in the margin above the grid, or at
                    // the top edge when that margin is 64 pixels or less.
                    spriteBatch.Draw(profilepic, new Rectangle((width - 64) / 2, (yoff > 64 ? (yoff - 64) / 2 : 0), 64, 64), Color.White);


                    spriteBatch.DrawString(font, gamer.Gamertag, new Vector2(xoff, yoff + (GameState.grid_height * tilew) + 10), Color.Orange);

                }

                drawOption(spriteBatch, play, menuoffset == 0, width / 2 + 80, height / 2 - 50);
                drawOption(spriteBatch, help, menuoffset == 1, width / 2 + 40, height / 2 + 50);
                drawOption(spriteBatch, exit, menuoffset == 2, width / 2 +  0, height / 2 + 150);

            }
            else if (gamestate.state == GameState.STATE_INTRO)
            {
                    spriteBatch.Draw(titlepic, new Rectangle((width - titlepic.Width) / 2, (height - titlepic.Height) / 2, titlepic.Width, titlepic.Height), Color.White);

                    if (profilepic != null)
                    {
                        spriteBatch.Draw(profilepic, new Rectangle((width - 64) / 2, (yoff > 64 ? (yoff - 64) / 2 : 0), 64, 64), Color.White);

                    }

                    // "press start" bobs up and down by up to 10 pixels just below the title
                    // image.
                    spriteBatch.DrawString(font, "press start", new Vector2((width - font.MeasureString("press start").X) / 2, (height - titlepic.Height) / 2 + titlepic.Height + (int)(Math.Sin(animationClock) * 10)), Color.White);
            }

            // Help pages draw on top of any screen, so the same overlay serves the main menu and
            // the in-game help.
            if (helpActive == true)
            {

                int shorterSide = height * 80 / 100;

                switch (helpPage)
                {

                    case 0:
                spriteBatch.Draw(helpimg0, new Rectangle((width - shorterSide) / 2, (height - shorterSide) / 2, shorterSide, shorterSide), Color.White);
                        break;

                    case 1:
                        spriteBatch.Draw(helpimg1, new Rectangle((width - shorterSide) / 2, (height - shorterSide) / 2, shorterSide, shorterSide), Color.White);
                        break;

                    case 2:
                        spriteBatch.Draw(helpimg2, new Rectangle((width - shorterSide) / 2, (height - shorterSide) / 2, shorterSide, shorterSide), Color.White);
                        break;

                    case 3:
                        spriteBatch.Draw(helpimg3, new Rectangle((width - shorterSide) / 2, (height - shorterSide) / 2, shorterSide, shorterSide), Color.White);
                        break;
                }

                spriteBatch.Draw(buttona, new Rectangle((width - 60) / 2, yoff + (GameState.grid_height * tilew) + 10 + 3,60,60), Color.White);
            }
            // The avatar is drawn after End so it appears over all sprites, which are flushed when
            // End is called.
            spriteBatch.End();

            if (avatarRenderer != null)
                avatarRenderer.Draw(anim.BoneTransforms, anim.Expression);
            

            base.Draw(gameTime);
        }

        

        /// <summary>
        /// Draws pickups, smoke, fire and popups first, then the player and its shield markers,
        /// then asteroids and explosions last so hazards stay on top.
        /// </summary>
        private void drawPlayers()
        {
            foreach (Character c in characters)
            {
                if (c.type == Character.TYPE_STAR)
                {
                    spriteBatch.Draw(character, new Rectangle(c.locSize.X, c.locSize.Y, c.locSize.Width, c.locSize.Height), 
                        null, Color.White, c.rotation, new Vector2(character.Width / 2, character.Height / 2), SpriteEffects.None, 0f);
                }

                if (c.type == Character.TYPE_SHIELD)
                {
                    spriteBatch.Draw(spaceman, new Rectangle(c.locSize.X, c.locSize.Y, c.locSize.Width, c.locSize.Height), 
                    null, Color.White, c.rotation, new Vector2(character.Width / 2, character.Height / 2), SpriteEffects.None, 0f);
                }

                if (c.type == Character.TYPE_SMOKE)
                {
                    spriteBatch.Draw(smoke, new Rectangle(c.locSize.X, c.locSize.Y, c.locSize.Width/2, c.locSize.Height/2), null, Color.White, c.rotation, new Vector2(asteroid.Width / 2, asteroid.Height / 2), SpriteEffects.None, 0f);
                }

                else
                if (c.type == Character.TYPE_FIRE)
                {
                    spriteBatch.Draw(fire, new Rectangle(c.locSize.X , c.locSize.Y , c.locSize.Width, c.locSize.Height), null, Color.White, c.rotation, new Vector2(fire.Width / 2, fire.Height / 2), SpriteEffects.None, 0f);
                }

                else
                if (c.type == Character.TYPE_LEVEL)
                {
                    spriteBatch.Draw(level_up, new Rectangle(c.locSize.X, c.locSize.Y, c.locSize.Width, c.locSize.Height),
                    null, Color.White, c.rotation, new Vector2(level_up.Width / 2, level_up.Height / 2), SpriteEffects.None, 0f);

                }

                else
                if (c.type == Character.TYPE_BONUS)
                {
                    spriteBatch.Draw(combo_up, new Rectangle(c.locSize.X, c.locSize.Y, c.locSize.Width, c.locSize.Height),
                    null, Color.White, c.rotation, new Vector2(combo_up.Width / 2, combo_up.Height / 2), SpriteEffects.None, 0f);

                }

                else
                if (c.type == Character.TYPE_COMBO)
                {
                    spriteBatch.Draw(combo_bonus, new Rectangle(c.locSize.X, c.locSize.Y, c.locSize.Width, c.locSize.Height),
                    null, Color.White, c.rotation, new Vector2(combo_up.Width / 2, combo_up.Height / 2), SpriteEffects.None, 0f);

                }

            }

            // Draws the player at the same 60 by 80 box updatePlayers uses for hits, offset by the
            // grid origin.
            spriteBatch.Draw(spaceman, new Rectangle(xoff + (int)gamestate.spx - 30 , yoff + (int)gamestate.spy - 40, 60, 80), null, Color.White, 0f, new Vector2(0, 0), SpriteEffects.None, 0f);

            // One small spinning marker per shield, stacked 15 pixels apart beside the player, at
            // most three since pickups cap there.
            for (int i = 0; i < gamestate.shields; i++)
            {
                spriteBatch.Draw(character, new Rectangle(xoff + (int)gamestate.spx + 25, yoff + (int)gamestate.spy - 15 + i * 15, 15, 15), null, Color.White, (float)animationClock, new Vector2(character.Width / 2, character.Height / 2), SpriteEffects.None, 0f);
            }


            foreach (Character c in characters)
            {
                if (c.type == Character.TYPE_BAD)
                {
                    spriteBatch.Draw(asteroid, c.locSize, null, Color.White, c.rotation, new Vector2(asteroid.Width / 2, asteroid.Height / 2), SpriteEffects.None, 0f);
                }

                if (c.type == Character.TYPE_EXPLODE)
                {
                    spriteBatch.Draw(character, new Rectangle(c.locSize.X, c.locSize.Y, c.locSize.Width, c.locSize.Height), null, 
                        Color.White, c.rotation, new Vector2(character.Width / 2, character.Height / 2), SpriteEffects.None, 0f);
                }
            }



        }

        /// <summary>
        /// Draws every grid tile and animates its size, keeping the selected tile to draw last on
        /// top with a wobble. It then draws characters, the gamer picture, score, level and button
        /// hints.
        /// </summary>
        private void drawGame()
        {
            Color colSelected = Color.WhiteSmoke;
            float rotSelected = 0;
            Texture2D texSelected = black;
            float sizeSelected = 1;

            for (int x = 0; x < GameState.grid_width; x++)
            {
                for (int y = 0; y < GameState.grid_height; y++)
                {
                    // UPDATE GRID
                    if (gamestate.grid[y, x].shrinking == true && gamestate.grid[y, x].size > 0)
                    {
                        // Tiles shrink by 0.01 per frame while flagged and regrow by 0.01 up to
                        // full size otherwise, so a full regrow from 0 takes about 100 frames.
                        gamestate.grid[y, x].size -= 0.01f;
                    }
                    else
                    {
                        if (gamestate.grid[y, x].size < 1)
                        {
                            gamestate.grid[y, x].size += 0.01f;
                        }
                    }

                    Texture2D tex = black;
                    // Colour code picks the texture; any code not listed keeps the black default.
                    switch (gamestate.grid[y, x].colour)
                    {
                        case GameState.TYPE_RED:
                            tex = red;
                            break;

                        case GameState.TYPE_BLUE:
                            tex = blue;
                            break;

                        case GameState.TYPE_GREEN:
                            tex = green;
                            break;

                        case GameState.TYPE_YELLOW:
                            tex = yellow;
                            break;
                        case GameState.TYPE_NONE:
                            tex = black;
                            break;

                    }
                    Color c = Color.White;
                    float rot = 0;
                    // Direction becomes a clockwise screen rotation: up 0, right 90, down 180,
                    // left 270 degrees. Unknown directions stay at 0.
                    switch (gamestate.grid[y, x].direction)
                    {
                        case Node.DIR_DOWN:
                            rot = MathHelper.ToRadians(180);
                            break;
                        case Node.DIR_LEFT:
                            rot = MathHelper.ToRadians(270);
                            break;
                        case Node.DIR_RIGHT:
                            rot = MathHelper.ToRadians(90);
                            break;
                        case Node.DIR_UP:
                            rot = MathHelper.ToRadians(0);
                            break;
                        
                    }

                    if (gamestate.x == x && gamestate.y == y)
                    {
                        colSelected = c;
                        rotSelected = rot;
                        texSelected = tex;
                        sizeSelected = gamestate.grid[y, x].size;
                    }
                    else
                    {
                        drawRotTile(x, y, gamestate.grid[y, x].size, rot, tex);
                    }


                }
            }
            // The selected tile circles its cell centre with a 10-pixel radius as the clock
            // advances. The origin comes from the red texture, so all tile textures are expected
            // to share its size.
            spriteBatch.Draw(texSelected, new Rectangle((int)(gamestate.x * tilew + xoff + tilew / 2) + (int)(10 * Math.Sin(animationClock)),
                (int)(gamestate.y * tilew + yoff + tilew / 2) + (int)(10 * Math.Cos(animationClock)),
                (int)(tilew * sizeSelected), 
                (int)(tilew * sizeSelected)), 
                null, colSelected, 
                rotSelected, 
                new Vector2(red.Width / 2, red.Height / 2), SpriteEffects.None, 0f);


            drawPlayers();


            if (profilepic != null)
            {
                spriteBatch.Draw(profilepic, new Rectangle((width - 64) / 2, (yoff > 64 ? (yoff - 64) / 2 : 0), 64, 64), Color.White);


                
            }

            // The score sits just under the grid and the level, shown counting from 1, just above
            // it.
            spriteBatch.DrawString(font, " " + gamestate.score, new Vector2(xoff , yoff + (GameState.grid_height * tilew) + 3), Color.Orange);
            spriteBatch.DrawString(font, " Level: " + (gamestate.level + 1), new Vector2(xoff , yoff - 40), Color.Orange);
            if (helpActive == false)
            {
                spriteBatch.Draw(buttona, new Rectangle((width - 60) / 2 - 35, yoff + (GameState.grid_height * tilew) + 10 + 3, 60, 60), Color.White);
                spriteBatch.Draw(buttonb, new Rectangle((width - 60) / 2 + 35, yoff + (GameState.grid_height * tilew) + 10 + 3, 60, 60), Color.White);
            }

        }

        /// <summary>
        /// Converts a grid cell to the pixel centre of that cell and draws one full-size tile
        /// there.
        /// </summary>
        private void drawRotTile(int x, int y, float size, float rot, Texture2D graph)
        {
            if (rot == MathHelper.ToRadians(180))
                drawRotExactTile(x * tilew + xoff + tilew / 2, y * tilew + yoff + tilew / 2, tilew, tilew, size, rot, graph);
            else
                drawRotExactTile(x * tilew + xoff + tilew / 2, y * tilew + yoff + tilew / 2, tilew, tilew, size, rot, graph);

        }
        /// <summary>
        /// Draws a texture centred on x, y with the size factor applied, rotating about the red
        /// texture's midpoint.
        /// </summary>
        private void drawRotExactTile(int x, int y, int w, int h, float size, float rot, Texture2D graph)
        {
            spriteBatch.Draw(graph, new Rectangle(x, y, (int)(w * size), (int)(h * size)), null, Color.White, rot, new Vector2(red.Width / 2, red.Height / 2), SpriteEffects.None, 0f);

        }

        /// <summary>
        /// Pause menu: two cursor sprites flank the highlighted row, moving 60 pixels per
        /// menuoffset step, and the chosen text turns orange.
        /// </summary>
        private void drawQuitToMenu()
        {
            int shorterSide = height * 80 / 100;
            spriteBatch.Draw(menu, new Rectangle((width - shorterSide) / 2, (height - shorterSide) / 2, shorterSide, shorterSide), Color.White);


            spriteBatch.Draw(character, new Rectangle(width / 2 - 170, (height - 70) / 2 - 50 + menuoffset * 60, 70, 70), Color.White);
            spriteBatch.Draw(character, new Rectangle(width / 2 + 100, (height - 70) / 2- 50 + menuoffset * 60, 70, 70), Color.White);


            Color c = Color.White;
            string str = "continue";
            if (menuoffset == 0)
                c = Color.Orange;

            spriteBatch.DrawString(font, str, new Vector2((width - font.MeasureString(str).X) / 2, height / 2 - 60), c);

            c = Color.White;
            str = "help";
            if (menuoffset == 1)
                c = Color.Orange;

            spriteBatch.DrawString(font, str, new Vector2((width - font.MeasureString(str).X) / 2, height / 2), c);


            c = Color.White;
            str = "quit to menu";
            if (menuoffset == 2)
                c = Color.Orange;

            spriteBatch.DrawString(font, str, new Vector2((width - font.MeasureString(str).X) / 2, height / 2 + 60), c);
        }

        /// <summary>
        /// Lists rows 0 to 4 of the stored high-score table, so PlayerName and Score must each hold
        /// at least five entries. The row saved this run is orange.
        /// </summary>
        private void drawFailToMenu()
        {
            int shorterSide = height * 80 / 100;
            spriteBatch.Draw(menu, new Rectangle((width - shorterSide) / 2, (height - shorterSide) / 2, shorterSide, shorterSide), Color.White);

            for (int i = 0; i < 5; i++)
            {
                string str = (i + 1) + ": " + Stores.theData.PlayerName[i] + " " + Stores.theData.Score[i];
                spriteBatch.DrawString(font, str, new Vector2(width / 2 - 170, height / 2 - 80 +
                    33 * i), (i == whichScore ? Color.Orange : Color.White));

            }

            string str2 = "press start";


            spriteBatch.DrawString(font, str2, new Vector2((width - font.MeasureString(str2).X) / 2, height / 2 + 120), Color.Orange);
        }


        /// <summary>
        /// Moves menuoffset within 0 to max - 1 using the left stick or D-pad. The stick must pass
        /// 0.5 to move and return inside 0.3 on both axes, with the D-pad released, before moving
        /// again. Returns true only when help is open and has taken the input.
        /// </summary>
        private bool actionMenu(int max)
        {
            if (helpActive == true)
            {
                actionHelp();
                return true;
            }

            xval = GamePad.GetState(pad).ThumbSticks.Left.X;
            yval = GamePad.GetState(pad).ThumbSticks.Left.Y;

            if (reset == true)
            {

                float msensitivity = 0.5f;
                float mdis_sensitivity = msensitivity * -1;


                if (yval < mdis_sensitivity || GamePad.GetState(pad).DPad.Down == ButtonState.Pressed)
                {
                    reset = false;
                    if (menuoffset < max - 1)
                        menuoffset++;
                }

                if (yval > msensitivity || GamePad.GetState(pad).DPad.Up == ButtonState.Pressed)
                {
                    reset = false;
                    if (menuoffset > 0)
                        menuoffset--;
                }
                
            }
            else
            {
                float sensitivity = 0.3f;
                float dis_sensitivity = sensitivity * -1;

                if (xval < sensitivity && xval > dis_sensitivity && yval < sensitivity && yval > dis_sensitivity)
                {
                    if (GamePad.GetState(pad).DPad.Down != ButtonState.Pressed && GamePad.GetState(pad).DPad.Up != ButtonState.Pressed)
                    {
                        reset = true;
                    }
                }
            }


            return false;
        }

        /// <summary>
        /// Pixel offset for the scrolling background, incremented by Draw.
        /// </summary>
        int backgroundSlip = 0;
        /// <summary>
        /// A press shows the next help page, and after the fourth page help closes. The latch
        /// re-arms only when A and B are both released, so one press turns one page.
        /// </summary>
        private void actionHelp()
        {
            if (reset == true)
            {
                if (GamePad.GetState(pad).Buttons.A == ButtonState.Pressed)
                {
                    helpPage++;
                    if (helpPage == 4)
                        helpActive = false;


                    reset = false;

                }
            }
            else
            {
                if (GamePad.GetState(pad).Buttons.A != ButtonState.Pressed)
                {
                    if (GamePad.GetState(pad).Buttons.B != ButtonState.Pressed)
                    {

                        reset = true;

                    }
                }
            }
        }

        /// <summary>
        /// In play, reads the controlling pad: the stick steers sideways, A thrusts, B acts on the
        /// tile under the player. When help is open it pages through help instead.
        /// </summary>
        private void actionGame(GameTime gameTime)
        {
            if (helpActive == true)
            {
                actionHelp();
                return;
            }


            // The player object moves ten pixels per full stick deflection, with Y inverted
            // because the stick's up is positive while screen Y grows downward.
            player.locSize.X += (int)(GamePad.GetState(pad).ThumbSticks.Left.X * 10);
            player.locSize.Y += (int)(GamePad.GetState(pad).ThumbSticks.Left.Y * 10) * -1;
            player.bound(width, height);


            xval = GamePad.GetState(pad).ThumbSticks.Left.X;
            yval = GamePad.GetState(pad).ThumbSticks.Left.Y;



            // Physics pauses while a Guide screen is open. Horizontal speed is twice the stick
            // value per frame.
            if (!Guide.IsVisible)
            {
                gamestate.spx += xval * 2;

                // Vertical speed rises 0.3 per frame while A is held, up to about 6, and otherwise
                // falls 0.2 per frame toward -3. At the cap even while thrusting it dips by 0.2,
                // so it hovers near 6. Starting from rest, 20 frames of thrust reach the cap.
                if (gamestate.flying == 1 && gamestate.spv < 6)
                {
                    gamestate.spv += 0.3f;

                }
                else
                {
                    if (gamestate.spv > -3)
                    {
                        gamestate.spv -= 0.2f;

                    }
                }

                // Positive speed lifts the player because screen Y grows downward.
                gamestate.spy -= gamestate.spv;
            }



            // Keeps the position inside the grid, 0 to grid size times tilew minus 1, so the cell
            // indices below stay valid.
            if (gamestate.spx > GameState.grid_width * tilew - 1)
            {
                gamestate.spx = GameState.grid_width * tilew -1;
            }

            if (gamestate.spx < 0)
            {
                gamestate.spx = 0;
            }

            if (gamestate.spy > GameState.grid_height * tilew - 1)
            {
                gamestate.spy = GameState.grid_height * tilew - 1;
            }

            if (gamestate.spy < 0)
            {
                gamestate.spy = 0;
            }


            // Cell under the player; for example, with tilew 64 an spx of 130 gives column 2.
            gamestate.x = (int)gamestate.spx / tilew;
            gamestate.y = (int)gamestate.spy / tilew;
            // Holding A both thrusts and clears the latch, so B cannot act until A has been
            // released.
            if (GamePad.GetState(pad).Buttons.A == ButtonState.Pressed)
            {
                gamestate.flying = 1;
                reset = false;
            }
            else
            {
                gamestate.flying = 0;
            }


            // B acts once per press on the selected cell. The latch returns only when A, B and all
            // D-pad directions are released.
            if (reset == true)
            {
                if (GamePad.GetState(pad).Buttons.B == ButtonState.Pressed)
                {
                    gamestate.destroySelected();
                    reset = false;
                    return;
                }
            }
            else
            {
                if (GamePad.GetState(pad).Buttons.A != ButtonState.Pressed)
                {
                    if (GamePad.GetState(pad).Buttons.B != ButtonState.Pressed)
                    {
                        if (GamePad.GetState(pad).DPad.Down != ButtonState.Pressed && GamePad.GetState(pad).DPad.Up != ButtonState.Pressed && GamePad.GetState(pad).DPad.Right != ButtonState.Pressed && 
                            GamePad.GetState(pad).DPad.Left != ButtonState.Pressed)
                        {
                            reset = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the highlighted main-menu entry after a fresh A. If the all-clear notice is up,
        /// that press only dismisses it. Entry 0 starts a new run, 1 opens help with the latch
        /// cleared so the same press does not turn a page, and 2 quits.
        /// </summary>
        private void doMenuAction()
        {
            avatarClap();
            if (gamestate.clear == true)
            {
                gamestate.clear = false;
                return;
            }

            if (menuoffset == 0)
            {
                soundBank.PlayCue("play");
                
                gamestate.level = 0;
                
                // Play always starts at MODE_HARD. Update maps MODE_HARD to practice presence and
                // MODE_EASY to puzzle presence.
                gamestate.dificulty = GameState.MODE_HARD;

                NewLevel();

                gamestate.state = GameState.STATE_GAME;

            }

            if (menuoffset == 1)
            {
                soundBank.PlayCue("help");
                helpActive = true;
                helpPage = 0;
                reset = false;

            }
            if (menuoffset == 2)
            {
                // In trial mode quitting first shows a message, and the game exits from thenQuit
                // once it is dismissed.
                if (Guide.IsTrialMode == true)
                {
                    messageBeforeQuit("Thanks for trying Meltdown Moon. If you liked playing please consider buying the game for many more levels of chaotic puzzling action!\n\n Thanks again.\n\nr.b.l.n");
                    return;
                }
                else
                    this.Exit();
            }
        }

        /// <summary>
        /// Applies the highlighted pause-menu entry. Continue and help both return to play, help
        /// with the help overlay open, and quit returns to the main menu with the highlight reset
        /// to the first entry.
        /// </summary>
        private void doMenuActionInGame()
        {
            avatarClap();
            if (menuoffset == 0)
            {
                soundBank.PlayCue("resume");
                gamestate.state = GameState.STATE_GAME;

            }

            if (menuoffset == 1)
            {
                soundBank.PlayCue("help");
                gamestate.state = GameState.STATE_GAME;
                helpActive = true;
                helpPage = 0;
                reset = false;
            }
            if (menuoffset == 2)
            {
                menuoffset = 0;

                // Play "MELTDOWN MOON" cue
				soundBank.PlayCue("meltdownmoon");

                // The board is kept as it was; the next Play from the main menu calls NewLevel to
                // reset it.
                gamestate.state = GameState.STATE_MENU;
            }
        }
    }
}
