/*
 * Checks the bloom pass and the avatar's animation blending, mostly through TestGame, which
 * renders frames, returns the 800-wide frame as a flat Color array and reads game fields by name
 * with Get. Two tests compare pixels. One checks that bright areas spill light onto dark
 * neighbours while distant background stays exact. The other checks that a frame with nothing
 * bright enough passes through the bloom unchanged. The last two follow AvatarBlendedAnimation,
 * once through a level-up in play and once on its own with a fixed time step.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace SimpleGame.Tests
{
    public class BloomAndAvatarTests
    {
        [Fact]
        public void BrightAreasGlowOntoTheDarkBesideThem()
        {
            using (TestGame game = new TestGame())
            {
                game.Render();
                Color[] frame = game.Frame();
                Color[] background = new Color[64 * 64];
                game.Content.Load<Texture2D>("sprites\\Background").GetData(background);
                int titleTop = (600 - game.Content.Load<Texture2D>("sprites\\title").Height) / 2;

                // Pixels are indexed row * 800 + column, so this is column 400, three rows above
                // the title's top edge, which (600 - height) / 2 places so the title is centred
                // vertically; red and blue each more than 20 above the background's show light
                // spilled from the title.
                Color nextToTitle = frame[(titleTop - 3) * 800 + 400];
                Assert.True(nextToTitle.R > background[0].R + 20 && nextToTitle.B > background[0].B + 20);
                // Row 595, column 5 is a corner far from anything bright, so it must match the
                // first background texel exactly.
                Assert.Equal(background[0], frame[595 * 800 + 5]);
            }
        }

        [Fact]
        public void AFrameWithNothingOverTheThresholdComesOutUnchanged()
        {
            using (TestGame game = new TestGame())
            {
                // The clear colour and the 60,50,30 patch drawn with a white tint are both dim, so
                // the bloom's bright pass has nothing to spread.
                game.GraphicsDevice.Clear(new Color(40, 20, 10, 255));
                Texture2D patch = new Texture2D(game.GraphicsDevice, 100, 100);
                patch.SetData(Enumerable.Repeat(new Color(60, 50, 30, 255), 100 * 100).ToArray());
                SpriteBatch batch = new SpriteBatch(game.GraphicsDevice);
                batch.Begin(SpriteBlendMode.AlphaBlend);
                batch.Draw(patch, new Rectangle(100, 100, 100, 100), Color.White);
                batch.End();
                Color[] before = game.Frame();

                // Draw runs directly on the single BloomComponent over what the device already
                // holds; the test relies on it accepting a null GameTime.
                game.Components.OfType<BloomComponent>().Single().Draw(null);
                Assert.Equal(before, game.Frame());
            }
        }

        [Fact]
        public void ALevelUpPlaysTheCelebrationThenTheAvatarStandsAgain()
        {
            using (TestGame game = new TestGame())
            {
                game.StartPlay();
                // The GroupOfThree grid from GameJobTests: B on (4,3) clears three tiles for 4
                // points, taking the score from 99 to 103 and the level to 1.
                game.SetGrid("220101010", "012020101", "101212010", "010311201", "101020120", "010101012");
                game.PutPlayerOn(4, 3);
                game.State.score = 99;
                game.Press(Keys.B);
                Assert.Equal(1, game.State.level);

                AvatarAnimation[] animations = game.Get<AvatarAnimation[]>("avatarAnimations");
                AvatarBlendedAnimation anim = game.Get<AvatarBlendedAnimation>("anim");
                // After 15 frames the celebration, entry 1 of avatarAnimations, must be fully
                // blended in; animCountMax frames later the avatar must be back in entry 0.
                game.Step(15);
                Assert.Equal(animations[1].BoneTransforms, anim.BoneTransforms);
                game.Step(game.Get<int>("animCountMax"));
                Assert.Equal(animations[0].BoneTransforms, anim.BoneTransforms);
            }
        }

        [Fact]
        public void HalfWayThroughABlendEachBoneLiesBetweenTheTwoPoses()
        {
            AvatarAnimation clap = new AvatarAnimation(AvatarAnimationPreset.Clap);
            AvatarBlendedAnimation anim = new AvatarBlendedAnimation(new AvatarAnimation(AvatarAnimationPreset.Stand0));
            // Copied before Play, so the starting pose stays fixed while Update changes the
            // blend's bones.
            Matrix[] from = anim.BoneTransforms.ToArray();
            anim.Play(clap);
            // At 0.125 seconds each of the 16 entries of every bone must be the mean of the two
            // poses to four decimal places, so the blend is half done here.
            anim.Update(TimeSpan.FromSeconds(0.125), true);

            for (int bone = 0; bone < from.Length; bone++)
            {
                float[] a = Elements(from[bone]), b = Elements(clap.BoneTransforms[bone]), blend = Elements(anim.BoneTransforms[bone]);
                for (int i = 0; i < 16; i++)
                    Assert.Equal((a[i] + b[i]) / 2, blend[i], 4);
            }
        }

        /// <summary>
        /// Lists entries row by row, M11 to M44, so index i names the same element in all three
        /// matrices.
        /// </summary>
        static float[] Elements(Matrix m)
        {
            return new[] { m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24, m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44 };
        }
    }
}
