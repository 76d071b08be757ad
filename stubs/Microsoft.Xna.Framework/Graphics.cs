// Stand-in for XNA Game Studio 3.1 (Microsoft.Xna.Framework.Graphics and .Content), not the real
// framework: no GPU and no shaders. The back buffer is a bitmap that SpriteBatch draws into with
// System.Drawing, and ContentManager reads the source assets (PNG images, .spritefont XML).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Microsoft.Xna.Framework.Graphics
{
    using Graphics = System.Drawing.Graphics;

    public enum SpriteBlendMode
    {
        None,
        AlphaBlend
    }

    public enum SpriteEffects
    {
        None
    }

    public enum SurfaceFormat
    {
        Color
    }

    public struct Viewport
    {
        internal Viewport(int width, int height)
            : this()
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public float AspectRatio
        {
            get { return (float)Width / Height; }
        }
    }

    public class GraphicsDevice
    {
        internal readonly Bitmap backBuffer;

        internal GraphicsDevice(int width, int height)
        {
            backBuffer = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        }

        public Viewport Viewport
        {
            get { return new Viewport(backBuffer.Width, backBuffer.Height); }
        }

        public void Clear(Color color)
        {
            using (Graphics g = Graphics.FromImage(backBuffer))
                g.Clear(color.ToDrawing());
        }

        /// <summary>
        /// Copies the back buffer into the texture.
        /// </summary>
        public void ResolveBackBuffer(ResolveTexture2D resolveTarget)
        {
            using (Graphics g = Graphics.FromImage(resolveTarget.bitmap))
            {
                g.CompositingMode = CompositingMode.SourceCopy;
                g.DrawImageUnscaled(backBuffer, 0, 0);
            }
        }
    }

    public class Texture2D
    {
        internal readonly Bitmap bitmap;
        readonly int width, height;

        internal Texture2D(Bitmap bitmap)
        {
            this.bitmap = bitmap;
            width = bitmap.Width;
            height = bitmap.Height;
        }

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
            : this(new Bitmap(width, height, PixelFormat.Format32bppArgb))
        {
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }

        /// <summary>
        /// Reads the pixels, row by row. Only Color data is supported.
        /// </summary>
        public void GetData<T>(T[] data) where T : struct
        {
            Color[] colors = (Color[])(object)data;
            int[] argb = new int[width * height];
            BitmapData locked = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(locked.Scan0, argb, 0, argb.Length);
            bitmap.UnlockBits(locked);
            for (int i = 0; i < argb.Length; i++)
                colors[i] = new Color((byte)(argb[i] >> 16), (byte)(argb[i] >> 8), (byte)argb[i], (byte)(argb[i] >> 24));
        }

        /// <summary>
        /// Writes the pixels, row by row. Only Color data is supported.
        /// </summary>
        public void SetData<T>(T[] data) where T : struct
        {
            Color[] colors = (Color[])(object)data;
            int[] argb = new int[width * height];
            for (int i = 0; i < argb.Length; i++)
                argb[i] = colors[i].A << 24 | colors[i].R << 16 | colors[i].G << 8 | colors[i].B;
            BitmapData locked = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(argb, 0, locked.Scan0, argb.Length);
            bitmap.UnlockBits(locked);
        }
    }

    public class ResolveTexture2D : Texture2D
    {
        /// <summary>
        /// numberLevels and format are ignored, so the texture is always one 32-bit ARGB level.
        /// </summary>
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(graphicsDevice, width, height)
        {
        }
    }

    public class SpriteFont
    {
        static readonly Graphics measuring = Graphics.FromImage(new Bitmap(1, 1));
        internal readonly Font font;

        internal SpriteFont(string fontName, float size)
        {
            font = new Font(fontName, size);
        }

        public Vector2 MeasureString(string text)
        {
            // Sizes come from System.Drawing's layout of the named font, not from a glyph sheet as
            // in XNA, so they can differ from XNA's.
            SizeF size = measuring.MeasureString(text, font);
            return new Vector2(size.Width, size.Height);
        }
    }

    /// <summary>
    /// Draws between Begin and End. The texture tint is ignored; string colours are used.
    /// </summary>
    public class SpriteBatch
    {
        readonly GraphicsDevice graphicsDevice;
        Graphics g;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        public void Begin(SpriteBlendMode blendMode)
        {
            // Each Draw paints at once, rather than at End as XNA's deferred batch does. A Draw
            // outside Begin and End finds g null and throws NullReferenceException, where XNA
            // throws InvalidOperationException.
            g = Graphics.FromImage(graphicsDevice.backBuffer);
            g.CompositingMode = blendMode == SpriteBlendMode.None ? CompositingMode.SourceCopy : CompositingMode.SourceOver;
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            g.PixelOffsetMode = PixelOffsetMode.Half;
        }

        public void End()
        {
            g.Dispose();
            g = null;
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            Draw(texture, destinationRectangle, null, color, 0, new Vector2(), SpriteEffects.None, 0);
        }

        /// <summary>
        /// The texture is stretched over the rectangle, whose corner is where the origin (in texture
        /// pixels) lands, and turned about that point.
        /// </summary>
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            // sourceRectangle, effects and layerDepth are ignored, so the whole texture is drawn,
            // unflipped, in call order.
            DrawTexture(texture, destinationRectangle.X, destinationRectangle.Y, (float)destinationRectangle.Width / texture.Width, (float)destinationRectangle.Height / texture.Height, rotation, origin);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            // Here too the source rectangle is ignored, so a frame of a sprite sheet draws the
            // whole sheet.
            DrawTexture(texture, position.X, position.Y, scale, scale, rotation, origin);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            using (Brush brush = new SolidBrush(color.ToDrawing()))
                g.DrawString(text, spriteFont.font, brush, position.X, position.Y);
        }

        void DrawTexture(Texture2D texture, float x, float y, float scaleX, float scaleY, float rotation, Vector2 origin)
        {
            // A zero scale is a singular transform, which System.Drawing refuses. It draws nothing.
            if (scaleX == 0 || scaleY == 0)
                return;
            g.TranslateTransform(x, y);
            g.RotateTransform((float)(rotation * 180 / Math.PI));
            g.ScaleTransform(scaleX, scaleY);
            g.DrawImage(texture.bitmap, -origin.X, -origin.Y, texture.Width, texture.Height);
            g.ResetTransform();
        }
    }
}

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Loads the source assets below RootDirectory, beside the program: name.png as a Texture2D,
    /// name.spritefont as a SpriteFont.
    /// </summary>
    public class ContentManager
    {
        internal ContentManager()
        {
        }

        public string RootDirectory { get; set; }

        public T Load<T>(string assetName)
        {
            // Every call reads the file again and returns a new object, where XNA's ContentManager
            // keeps one instance for each asset name.
            bool font = typeof(T) == typeof(SpriteFont);
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RootDirectory, assetName.Replace('\\', '/')) + (font ? ".spritefont" : ".png");
            if (!File.Exists(path))
                throw new ContentLoadException("File not found: " + path);
            if (font)
            {
                // Only FontName and Size are read, so the style, spacing and character regions in
                // the file have no effect.
                XElement asset = XDocument.Load(path).Root.Element("Asset");
                return (T)(object)new SpriteFont((string)asset.Element("FontName"), (float)asset.Element("Size"));
            }
            using (Image image = Image.FromFile(path))
                return (T)(object)new Texture2D(new Bitmap(image));
        }
    }
}
