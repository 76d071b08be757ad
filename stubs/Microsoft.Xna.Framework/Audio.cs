// Stand-in for XNA Game Studio 3.1 (Microsoft.Xna.Framework.Audio), not the real framework: there is
// no sound device here. The banks take their paths and read nothing; PlayCue writes the cue's name on
// its own line to standard output, so a run shows which sound the game asked for.
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public class AudioEngine
    {
        public AudioEngine(string settingsFile)
        {
        }

        public void Update()
        {
        }
    }

    public class WaveBank
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
        }
    }

    public class SoundBank
    {
        public SoundBank(AudioEngine audioEngine, string filename)
        {
        }

        public void PlayCue(string name)
        {
            Console.WriteLine(name);
        }
    }
}
