/*
 * Drives the game through TestGame: keys go through the stubbed Keyboard, Press taps a key and
 * lets the game react, Step runs frames, SetGrid and PutPlayerOn lay out a board, and Get reads
 * game fields by name. The tests cover the main, pause and help menus, moving on and clearing
 * groups of the 9 by 6 tile grid, scoring, levels, combos, redeals, asteroids, shields and stars,
 * the trial limit, and a signed-out gamer or an unplugged pad. Several share the three fixed grids
 * below. Each grid is six strings of nine colour digits, and (x, y) means column and row.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace SimpleGame.Tests
{
    public class GameJobTests
    {
        /// <summary>
        /// Colour 1 at (4,2), (4,3) and (5,3), colour 2 at (0,0) and (1,0); no other tile matches a
        /// neighbour, and the one at (2,3) is alone.
        /// </summary>
        static readonly string[] GroupOfThree = { "220101010", "012020101", "101212010", "010311201", "101020120", "010101012" };
        /// <summary>
        /// Only (4,3) and (5,3) match.
        /// </summary>
        static readonly string[] LastPair = { "010101010", "101010101", "010102010", "101011201", "010102010", "101010101" };
        /// <summary>
        /// Colour 0 from (1,3) to (7,3), and a pair at (0,0) and (1,0).
        /// </summary>
        static readonly string[] RowOfSeven = { "330101010", "012010101", "121231210", "200000001", "012121210", "101010101" };

        [Fact]
        public void TheMenuChoiceMovesBetweenItsEndsAndATakesIt()
        {
            using (TestGame game = new TestGame())
            {
                // Enter leaves the intro for the main menu; Down and Up then show menuoffset
                // stopping at its ends, 2 and 0.
                game.Press(Keys.Enter);
                game.Render();
                foreach (int expected in new[] { 1, 2, 2 })
                {
                    game.Press(Keys.Down);
                    Assert.Equal(expected, game.Get<int>("menuoffset"));
                }
                foreach (int expected in new[] { 1, 0, 0 })
                {
                    game.Press(Keys.Up);
                    Assert.Equal(expected, game.Get<int>("menuoffset"));
                }
                // Offset 1 is help; the quit test uses offset 2.
                game.Press(Keys.Down);
                game.Press(Keys.A);
                Assert.True(game.Get<bool>("helpActive"));
            }
        }

        [Fact]
        public void PlayDealsTheGridAndTheKeysMoveThePlayerAndClearGroups()
        {
            using (TestGame game = new TestGame())
            {
                game.StartPlay();
                // A new run starts at score 0 and level 0, with 54 tiles in colours 0 to 3 on the
                // starting difficulty.
                Assert.Equal(GameState.STATE_GAME, game.State.state);
                Assert.Equal(0, game.State.score);
                Assert.Equal(0, game.State.level);
                Assert.Equal(9 * 6, game.State.grid.Length);
                Assert.All(game.State.grid.Cast<Node>(), n => Assert.InRange(n.colour, 0, 3));
                game.Render();

                // No asteroid gets near the player in the 40 frames after the sky is cleared.
                game.Characters.Clear();
                game.PutPlayerOn(4, 3);
                Keyboard.SetKey(Keys.Right, true);
                game.Step(40);
                Keyboard.SetKey(Keys.Right, false);
                // Holding Right for 40 frames moves the player one column, from 4 to 5, not one
                // column per frame.
                Assert.Equal(5, game.State.x);
                game.Characters.Clear();
                int row = game.State.y;
                // Holding A for 40 frames must leave the player on a higher row, which is a
                // smaller y.
                Keyboard.SetKey(Keys.A, true);
                game.Step(40);
                Keyboard.SetKey(Keys.A, false);
                Assert.True(game.State.y < row);
                game.Step();

                // The grid is indexed [row, column], so (4,2), (4,3) and (5,3) are grid[2,4],
                // grid[3,4] and grid[3,5]; B on (4,3) clears those three and adds 4, written 1 + 1
                // + 2.
                game.SetGrid(GroupOfThree);
                game.PutPlayerOn(4, 3);
                game.Press(Keys.B);
                Assert.Equal(1 + 1 + 2, game.State.score);
                // Node is a reference type, as the loop below sets fields through its iteration
                // variable, so this array holds the same tiles and later counts see their current
                // flags.
                Node[] tiles = game.State.grid.Cast<Node>().ToArray();
                Assert.True(game.State.grid[2, 4].shrinking && game.State.grid[3, 4].shrinking && game.State.grid[3, 5].shrinking);
                Assert.Equal(3, tiles.Count(n => n.shrinking));

                // (2,3) has no neighbour of its colour, so B there scores nothing and starts no
                // shrink.
                game.PutPlayerOn(2, 3);
                game.Press(Keys.B);
                Assert.Equal(4, game.State.score);
                Assert.Equal(3, tiles.Count(n => n.shrinking));

                // A matching tile that is still growing in does not make a group.
                game.State.grid[3, 1] = new Node(0) { size = 0.5f };
                game.Press(Keys.B);
                Assert.Equal(4, game.State.score);
                Assert.False(game.State.grid[3, 2].shrinking);

                // Cleared tiles are refilled from all of the difficulty's colours.
                game.State.dificulty = GameState.MODE_EASY;
                // Each tile is marked shrinking at size 0, so resetKilled treats all of them as
                // cleared; on easy, some new colour must be above the 0 to 3 seen at the start.
                foreach (Node n in game.State.grid)
                {
                    n.shrinking = true;
                    n.size = 0;
                }
                game.State.resetKilled();
                Assert.Contains(game.State.grid.Cast<Node>(), n => n.colour > 3);
            }
        }

        [Fact]
        public void LevelsAndCombosShowTheirBannersAndDrops()
        {
            using (TestGame game = new TestGame())
            {
                game.StartPlay();
                game.Characters.Clear();
                game.SetGrid(GroupOfThree);
                game.PutPlayerOn(4, 3);
                // 99 plus the group's 4 is 103, level 1: one level banner and no shield.
                game.State.score = 99;
                game.Press(Keys.B);
                Assert.Equal(1, game.State.level);
                Assert.Equal(1, game.Count(Character.TYPE_LEVEL));
                Assert.Contains("level up", game.Printed);
                Assert.Equal(0, game.Count(Character.TYPE_SHIELD));

                game.SetGrid(GroupOfThree);
                game.PutPlayerOn(4, 3);
                // 499 plus 4 is 503, level 5, which also drops one shield.
                game.State.score = 499;
                game.Press(Keys.B);
                Assert.Equal(5, game.State.level);
                Assert.Equal(1, game.Count(Character.TYPE_SHIELD));

                // The seven-tile row sets combo_bonus to 1 with a combo banner but no bonus drop;
                // with combo_bonus already 2, another seven takes it to 3 and brings one bonus
                // drop.
                game.SetGrid(RowOfSeven);
                game.PutPlayerOn(4, 3);
                game.Press(Keys.B);
                Assert.Equal(1, game.State.combo_bonus);
                Assert.Equal(1, game.Count(Character.TYPE_COMBO));
                Assert.Equal(0, game.Count(Character.TYPE_BONUS));

                game.State.combo_bonus = 2;
                game.SetGrid(RowOfSeven);
                game.PutPlayerOn(4, 3);
                game.Press(Keys.B);
                Assert.Equal(3, game.State.combo_bonus);
                Assert.Equal(1, game.Count(Character.TYPE_BONUS));
                game.Render();
            }
        }

        [Fact]
        public void AGridWithNoMoveLeftIsDealtAgainForAHundredPoints()
        {
            using (TestGame game = new TestGame())
            {
                game.StartPlay();
                game.SetGrid(LastPair);
                game.PutPlayerOn(4, 3);
                // Only text printed after this point is searched, so the message below comes from
                // this press.
                int printed = game.Printed.Length;
                game.Press(Keys.B);
                // The last pair scores 2, a fresh grid adds 100, and no tile of the new grid is
                // left shrinking.
                Assert.Equal(1 + 1 + 100, game.State.score);
                Assert.DoesNotContain(game.State.grid.Cast<Node>(), n => n.shrinking);
                Assert.Contains("meltdownmoon", game.Printed.Substring(printed));
            }
        }

        [Fact]
        public void AsteroidsFallUpToTheirCountAndHitsSetOffExplosions()
        {
            using (TestGame game = new TestGame())
            {
                game.StartPlay();
                game.Characters.Clear();
                // With level 4 and combo_bonus 3, the asteroid count is 4 + 1 - 3 / 3 = 4 by
                // integer division; 10 frames with an empty sky reach it.
                game.State.level = 4;
                game.State.combo_bonus = 3;
                game.Step(10);
                Assert.Equal(4 + 1 - 3 / 3, game.Count(Character.TYPE_BAD));

                game.Characters.Clear();
                game.PutPlayerOn(4, 3);
                // One shield takes the hit: shields falls to 0, play goes on, the asteroid is gone
                // and a single explosion is left.
                game.State.shields = 1;
                Character rock = game.Drop(Character.TYPE_BAD, game.HitPoint);
                game.Step();
                Assert.Equal(0, game.State.shields);
                Assert.Equal(GameState.STATE_GAME, game.State.state);
                Assert.DoesNotContain(rock, game.Characters.Cast<Character>());
                Character blast = game.Characters.Cast<Character>().Single(c => c.type == Character.TYPE_EXPLODE);
                // An asteroid placed at the explosion's centre is gone after the next frame.
                Character caught = game.Drop(Character.TYPE_BAD, blast.locSize.Center);
                game.Step();
                Assert.DoesNotContain(caught, game.Characters.Cast<Character>());
                game.Render();

                game.Characters.Clear();
                Point hit = game.HitPoint;
                // A star placed 30 left of and 40 above the hit point is still caught: "excelent"
                // is printed, the star is removed and one explosion appears.
                Character star = game.Drop(Character.TYPE_STAR, new Point(hit.X - 30, hit.Y - 40));
                game.Step();
                Assert.Contains("excelent", game.Printed);
                Assert.DoesNotContain(star, game.Characters.Cast<Character>());
                Assert.Equal(1, game.Count(Character.TYPE_EXPLODE));
            }
        }

        [Fact]
        public void ThePauseMenuContinuesOpensHelpAndQuitsToTheMenu()
        {
            using (TestGame game = new TestGame())
            {
                game.StartPlay();
                // Enter in play opens the pause menu, STATE_QUIT_TO_MENU with "game paused"
                // printed; A on its first choice goes back to play.
                game.Press(Keys.Enter);
                Assert.Equal(GameState.STATE_QUIT_TO_MENU, game.State.state);
                Assert.Contains("game paused", game.Printed);
                game.Render();
                game.Press(Keys.A);
                Assert.Equal(GameState.STATE_GAME, game.State.state);

                // Down then A opens help without leaving STATE_GAME, and four A presses page
                // through and close it.
                game.Press(Keys.Enter);
                game.Press(Keys.Down);
                game.Press(Keys.A);
                Assert.Equal(GameState.STATE_GAME, game.State.state);
                Assert.True(game.Get<bool>("helpActive"));
                for (int page = 0; page < 4; page++)
                    game.Press(Keys.A);
                Assert.False(game.Get<bool>("helpActive"));

                // This time the same keys end the run at the main menu, whose choice is back at
                // offset 0.
                game.Press(Keys.Enter);
                game.Press(Keys.Down);
                game.Press(Keys.A);
                Assert.Equal(GameState.STATE_MENU, game.State.state);
                Assert.Equal(0, game.Get<int>("menuoffset"));
            }
        }

        [Fact]
        public void FourPressesPageThroughHelpAndCloseIt()
        {
            using (TestGame game = new TestGame())
            {
                game.Press(Keys.Enter);
                game.Press(Keys.Down);
                game.Press(Keys.A);
                Assert.Contains("help", game.Printed);
                // helpPage runs 0 to 3 over the four pages; the fourth A closes help and leaves
                // the main menu showing.
                for (int page = 0; page < 4; page++)
                {
                    Assert.True(game.Get<bool>("helpActive"));
                    Assert.Equal(page, game.Get<int>("helpPage"));
                    game.Render();
                    game.Press(Keys.A);
                }
                Assert.False(game.Get<bool>("helpActive"));
                Assert.Equal(GameState.STATE_MENU, game.State.state);
            }
        }

        [Fact]
        public void QuitExitsAfterTheTrialMessageOnlyInTrialMode()
        {
            using (TestGame game = new TestGame())
            {
                bool exited = false;
                game.Exiting += (sender, e) => exited = true;
                game.Press(Keys.Enter);
                game.Press(Keys.Down);
                game.Press(Keys.Down);

                // Outside trial mode Quit exits at once with no "[Quit]" message; in trial mode
                // the message is printed and the game still exits.
                Guide.SimulateTrialMode = false;
                game.Press(Keys.A);
                Assert.True(exited);
                Assert.DoesNotContain("[Quit]", game.Printed);

                exited = false;
                Guide.SimulateTrialMode = true;
                game.Press(Keys.A);
                Assert.Contains("[Quit]", game.Printed);
                Assert.True(exited);
            }
        }

        [Fact]
        public void TheTrialEndsARunOverTwelveHundred()
        {
            using (TestGame game = new TestGame())
            {
                game.StartPlay();
                // A score of 1201 lets the full game play on, but in trial mode the run ends, 1201
                // goes into the first score slot and an "[Ok]" message shows, which Enter
                // dismisses to the main menu.
                game.State.score = 1201;
                Guide.SimulateTrialMode = false;
                game.Step();
                Assert.Equal(GameState.STATE_GAME, game.State.state);

                Guide.SimulateTrialMode = true;
                game.Step();
                Assert.Equal(GameState.STATE_GAME_OVER, game.State.state);
                Assert.Equal(1201, Stores.theData.Score[0]);
                Assert.Contains("[Ok]", game.Printed);
                game.Press(Keys.Enter);
                Assert.Equal(GameState.STATE_MENU, game.State.state);
            }
        }

        [Fact]
        public void SignOutAndUnpluggedPadStopTheGameAndPresenceFollowsTheScreen()
        {
            using (TestGame game = new TestGame())
            {
                game.Press(Keys.Enter);
                SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];
                // Presence follows the screen: AtMenu on the main menu, PracticeMode once A starts
                // play.
                Assert.Equal(GamerPresenceMode.AtMenu, gamer.Presence.PresenceMode);
                game.Press(Keys.A);
                Assert.Equal(GamerPresenceMode.PracticeMode, gamer.Presence.PresenceMode);

                // End in the keyboard stub unplugs pad One, so the next frame sets pleaseConnect;
                // Enter keeps the run in play, and once a second End plugs the pad back in, Enter
                // pauses as usual.
                TestGame.Tap(Keys.End);
                game.Step();
                Assert.True(game.Get<bool>("pleaseConnect"));
                game.Render();
                game.Press(Keys.Enter);
                Assert.Equal(GameState.STATE_GAME, game.State.state);
                TestGame.Tap(Keys.End);
                game.Press(Keys.Enter);
                Assert.Equal(GameState.STATE_QUIT_TO_MENU, game.State.state);

                // Home in the keyboard stub signs the gamer out, so the next frame sets
                // pleaseSignIn; A clears it and returns to the intro screen.
                TestGame.Tap(Keys.Home);
                game.Step();
                Assert.True(game.Get<bool>("pleaseSignIn"));
                game.Render();
                game.Press(Keys.A);
                Assert.Equal(GameState.STATE_INTRO, game.State.state);
                Assert.False(game.Get<bool>("pleaseSignIn"));
            }
        }
    }
}
