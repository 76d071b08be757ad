using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Storage;

namespace SimpleGame
{
    /// <summary>
    /// The high-score table: five entries, best first. Public so that XmlSerializer can write it.
    /// </summary>
    public class HighScoreData
    {
        public string[] PlayerName = { "", "", "", "", "" };
        public int[] Level = new int[5];
        public int[] Score = new int[5];
    }

    /// <summary>
    /// Keeps the high-score table in an XML file in the game's container on the chosen storage
    /// device. Until a device is chosen the table is held in memory only.
    /// </summary>
    static class Stores
    {
        const string ContainerName = "SimpleGame";
        const string FileName = "highscores.xml";
        static readonly XmlSerializer serializer = new XmlSerializer(typeof(HighScoreData));
        static StorageDevice device;
        public static HighScoreData theData = new HighScoreData();

        /// <summary>
        /// Reads the table from the device, or writes the empty table there when it has none yet.
        /// </summary>
        public static void Initialize(StorageDevice device)
        {
            Stores.device = device;
            try
            {
                string path = TablePath();
                if (!File.Exists(path))
                {
                    Save();
                    return;
                }
                using (FileStream stream = File.OpenRead(path))
                {
                    theData = (HighScoreData)serializer.Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                GameEngine.storageWarning("The high scores could not be read. " + e.Message);
            }
        }

        /// <summary>
        /// Puts the score in the first slot it beats and moves the entries below it down one; the
        /// fifth drops off. Returns the slot, or -1 when the score beats no entry.
        /// </summary>
        public static int SaveHighScore(string name, int level, int score)
        {
            for (int i = 0; i < theData.Score.Length; i++)
            {
                if (score > theData.Score[i])
                {
                    for (int j = theData.Score.Length - 1; j > i; j--)
                    {
                        theData.PlayerName[j] = theData.PlayerName[j - 1];
                        theData.Level[j] = theData.Level[j - 1];
                        theData.Score[j] = theData.Score[j - 1];
                    }
                    theData.PlayerName[i] = name;
                    theData.Level[i] = level;
                    theData.Score[i] = score;
                    if (device != null)
                        Save();
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The table's file in the game's container on the device.
        /// </summary>
        static string TablePath()
        {
            using (StorageContainer container = device.OpenContainer(ContainerName))
            {
                return Path.Combine(container.Path, FileName);
            }
        }

        static void Save()
        {
            try
            {
                using (FileStream stream = File.Create(TablePath()))
                {
                    serializer.Serialize(stream, theData);
                }
            }
            catch (Exception e)
            {
                GameEngine.storageWarning("The high scores could not be saved. " + e.Message);
            }
        }
    }
}
