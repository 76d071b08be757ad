/*
 * Tests that drive a windowless game through key presses and frames, and check the high-score
 * table that Stores keeps in memory and in the saved file under a temporary home folder. Each test
 * wraps its game in using, so that disposing it restores the console, the home folder and the keys
 * before the next test.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace SimpleGame.Tests
{
    public class StoresTests
    {
        [Fact]
        public void StartOnTheTitleOpensTheMenuAndHandsTheStorageDeviceToStores()
        {
            using (TestGame game = new TestGame())
            {
                game.Render();
                Assert.Equal(GameState.STATE_INTRO, game.State.state);
                game.Press(Keys.Enter);
                Assert.Equal(GameState.STATE_MENU, game.State.state);
                // Leaving the title with Enter is enough for the table file to be written.
                Assert.True(File.Exists(game.SavedTable));
            }
        }

        [Fact]
        public void AnAsteroidOnAnUnshieldedPlayerEndsTheRunAndSavesTheScore()
        {
            using (TestGame game = new TestGame())
            {
                game.StartPlay();
                game.State.score = 321;
                game.Drop(Character.TYPE_BAD, game.HitPoint);
                game.Drop(Character.TYPE_BAD, game.HitPoint);
                game.Step();
                Assert.Equal(GameState.STATE_GAME_OVER, game.State.state);
                // whichScore is the place that was taken, and 0 is the top.
                Assert.Equal(0, game.Get<int>("whichScore"));
                Assert.Contains("highscore", game.Printed);
                game.Render();

                // Clearing the table and reading it back from the device shows that 321 reached
                // the file, not just memory.
                Stores.theData = new HighScoreData();
                Stores.Initialize(TestGame.ChooseDevice());
                Assert.Equal(new[] { 321, 0, 0, 0, 0 }, Stores.theData.Score);
                Assert.Equal(Environment.UserName, Stores.theData.PlayerName[0]);
            }
        }

        [Fact]
        public void APlacedScoreMovesTheLowerOnesDownAndABeatenOneChangesNothing()
        {
            using (TestGame game = new TestGame())
            {
                Stores.Initialize(TestGame.ChooseDevice());
                foreach (int score in new[] { 500, 400, 300, 200, 100 })
                    Stores.SaveHighScore("p" + score, 1, score);

                // 350 goes below 400, at index 2, which moves 300 and 200 down one place and drops
                // 100.
                Assert.Equal(2, Stores.SaveHighScore("new", 3, 350));
                Assert.Equal(new[] { 500, 400, 350, 300, 200 }, Stores.theData.Score);
                Assert.Equal(new[] { "p500", "p400", "new", "p300", "p200" }, Stores.theData.PlayerName);
                Assert.Equal(new[] { 1, 1, 3, 1, 1 }, Stores.theData.Level);

                File.Delete(game.SavedTable);
                // A score equal to the lowest, 200, takes no place: the result is -1, and the
                // deleted file is not written again.
                Assert.Equal(-1, Stores.SaveHighScore("low", 1, 200));
                Assert.False(File.Exists(game.SavedTable));
                Assert.Equal(new[] { 500, 400, 350, 300, 200 }, Stores.theData.Score);
            }
        }

        [Fact]
        public void AnUnreadableTableWarnsAndTheGameGoesOn()
        {
            using (TestGame game = new TestGame())
            {
                Directory.CreateDirectory(Path.GetDirectoryName(game.SavedTable));
                // Text that is not a table must not stop the menu from opening; it only leaves the
                // table at zeros.
                File.WriteAllText(game.SavedTable, "not a table");
                game.Press(Keys.Enter);
                Assert.Contains("could not be read", game.Printed);
                Assert.Equal(GameState.STATE_MENU, game.State.state);
                Assert.Equal(new int[5], Stores.theData.Score);
            }
        }
    }
}
