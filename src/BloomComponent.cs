using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SimpleGame
{
    /// <summary>
    /// The values that shape the bloom. PresetSettings[0] is the default.
    /// </summary>
    class BloomSettings
    {
        /// <summary>
        /// Only colour brighter than this (0 to 1) blooms.
        /// </summary>
        public readonly float BloomThreshold;
        /// <summary>
        /// The standard deviation of the blur, in half-resolution pixels.
        /// </summary>
        public readonly float BlurAmount;
        public readonly float BloomIntensity;
        public readonly float BaseIntensity;
        public readonly float BloomSaturation;
        public readonly float BaseSaturation;

        public BloomSettings(float bloomThreshold, float blurAmount, float bloomIntensity, float baseIntensity, float bloomSaturation, float baseSaturation)
        {
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        public static BloomSettings[] PresetSettings =
        {
            //                Thresh  Blur  Bloom  Base  BloomSat  BaseSat
            new BloomSettings(0.25f,  4,    1.25f, 1,    1,        1),
        };
    }

    /// <summary>
    /// Makes the bright parts of the finished frame glow onto their surroundings. There are no
    /// shaders here, so the work runs on the CPU: the bright part is extracted and blurred at half
    /// resolution, then added back onto the frame.
    /// </summary>
    class BloomComponent : DrawableGameComponent
    {
        /// <summary>
        /// Taps on each side of a blur sample.
        /// </summary>
        const int BlurRadius = 7;
        public BloomSettings settings;
        SpriteBatch spriteBatch;
        ResolveTexture2D resolveTarget;
        Texture2D sceneTexture;
        int width, height, halfWidth, halfHeight;
        Color[] frame;
        /// <summary>
        /// Red, green and blue of each half-resolution pixel, 0 to 1.
        /// </summary>
        float[] bright, blurred;
        /// <summary>
        /// The adjusted glow of each half-resolution pixel, in 1/255 steps.
        /// </summary>
        int[] glow;

        public BloomComponent(Game game)
            : base(game)
        {
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            width = GraphicsDevice.Viewport.Width;
            height = GraphicsDevice.Viewport.Height;
            halfWidth = width / 2;
            halfHeight = height / 2;
            resolveTarget = new ResolveTexture2D(GraphicsDevice, width, height, 1, SurfaceFormat.Color);
            sceneTexture = new Texture2D(GraphicsDevice, width, height);
            frame = new Color[width * height];
            bright = new float[halfWidth * halfHeight * 3];
            blurred = new float[bright.Length];
            glow = new int[bright.Length];
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice.ResolveBackBuffer(resolveTarget);
            resolveTarget.GetData(frame);

            ExtractBright();
            float[] weights = GaussianWeights();
            BlurAndTranspose(bright, blurred, halfWidth, halfHeight, weights);
            BlurAndTranspose(blurred, bright, halfHeight, halfWidth, weights);
            Combine(bright);

            sceneTexture.SetData(frame);
            spriteBatch.Begin(SpriteBlendMode.None);
            spriteBatch.Draw(sceneTexture, new Rectangle(0, 0, width, height), Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Averages each 2x2 block of the frame and keeps what is over the threshold, rescaled so
        /// that the threshold becomes 0 and full brightness stays 1.
        /// </summary>
        void ExtractBright()
        {
            float threshold = settings.BloomThreshold;
            for (int y = 0; y < halfHeight; y++)
            {
                for (int x = 0; x < halfWidth; x++)
                {
                    Color a = frame[2 * y * width + 2 * x], b = frame[2 * y * width + 2 * x + 1];
                    Color c = frame[(2 * y + 1) * width + 2 * x], d = frame[(2 * y + 1) * width + 2 * x + 1];
                    int i = (y * halfWidth + x) * 3;
                    bright[i] = Extract((a.R + b.R + c.R + d.R) / 1020f, threshold);
                    bright[i + 1] = Extract((a.G + b.G + c.G + d.G) / 1020f, threshold);
                    bright[i + 2] = Extract((a.B + b.B + c.B + d.B) / 1020f, threshold);
                }
            }
        }

        static float Extract(float value, float threshold)
        {
            return Math.Max(0, (value - threshold) / (1 - threshold));
        }

        float[] GaussianWeights()
        {
            float theta = settings.BlurAmount;
            float[] weights = new float[2 * BlurRadius + 1];
            float total = 0;
            for (int n = -BlurRadius; n <= BlurRadius; n++)
            {
                weights[n + BlurRadius] = (float)(1.0 / Math.Sqrt(2 * Math.PI * theta) * Math.Exp(-(n * n) / (2 * theta * theta)));
                total += weights[n + BlurRadius];
            }
            for (int n = 0; n < weights.Length; n++)
                weights[n] /= total;
            return weights;
        }

        /// <summary>
        /// Blurs each row of source (columns wide, rows high) and writes it as a column of target,
        /// so that two calls blur across and then down and leave the image the right way round.
        /// Samples past the edge take the edge pixel.
        /// </summary>
        static void BlurAndTranspose(float[] source, float[] target, int columns, int rows, float[] weights)
        {
            float[] padded = new float[(columns + 2 * BlurRadius) * 3];
            for (int y = 0; y < rows; y++)
            {
                for (int x = -BlurRadius; x < columns + BlurRadius; x++)
                {
                    int s = (y * columns + Math.Min(Math.Max(x, 0), columns - 1)) * 3;
                    int p = (x + BlurRadius) * 3;
                    padded[p] = source[s];
                    padded[p + 1] = source[s + 1];
                    padded[p + 2] = source[s + 2];
                }
                for (int x = 0; x < columns; x++)
                {
                    float r = 0, g = 0, b = 0;
                    for (int n = 0; n < weights.Length; n++)
                    {
                        int p = (x + n) * 3;
                        float weight = weights[n];
                        r += padded[p] * weight;
                        g += padded[p + 1] * weight;
                        b += padded[p + 2] * weight;
                    }
                    int t = (x * rows + y) * 3;
                    target[t] = r;
                    target[t + 1] = g;
                    target[t + 2] = b;
                }
            }
        }

        /// <summary>
        /// Each frame pixel becomes the sum of itself and the blurred bright part over it, each
        /// adjusted in saturation (a mix between the colour's grey and the colour) and scaled by its
        /// intensity, clamped to 1. The glow is worked out once for each half-resolution pixel; the
        /// frame is worked in 1/256 steps, so that saturation and intensity 1 keep it exact.
        /// </summary>
        void Combine(float[] bloom)
        {
            for (int i = 0; i < bloom.Length; i += 3)
            {
                float grey = bloom[i] * 0.3f + bloom[i + 1] * 0.59f + bloom[i + 2] * 0.11f;
                for (int c = i; c < i + 3; c++)
                    glow[c] = (int)((grey + (bloom[c] - grey) * settings.BloomSaturation) * settings.BloomIntensity * 255 + 0.5f);
            }
            int saturation = (int)(settings.BaseSaturation * 256), intensity = (int)(settings.BaseIntensity * 256);
            for (int y = 0; y < height; y++)
            {
                int row = Math.Min(y / 2, halfHeight - 1) * halfWidth;
                for (int x = 0; x < width; x++)
                {
                    Color pixel = frame[y * width + x];
                    int grey = (pixel.R * 77 + pixel.G * 151 + pixel.B * 28) >> 8;
                    int i = (row + Math.Min(x / 2, halfWidth - 1)) * 3;
                    frame[y * width + x] = new Color(Channel(pixel.R, grey, saturation, intensity, glow[i]), Channel(pixel.G, grey, saturation, intensity, glow[i + 1]),
                        Channel(pixel.B, grey, saturation, intensity, glow[i + 2]), 255);
                }
            }
        }

        static byte Channel(int scene, int grey, int saturation, int intensity, int glow)
        {
            int value = (((grey << 8) + (scene - grey) * saturation) * intensity >> 16) + glow;
            return (byte)(value > 255 ? 255 : value);
        }
    }
}
