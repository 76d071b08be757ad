/*
 * A moving, spinning object with a type code, a bounding rectangle, a speed and a rotation.
 * randomiseLocation gives it a random size, a start just above the top edge, and random speed and
 * spin. update is then called once per frame to move it, and it returns true when the object
 * should be removed. bound clamps it inside an area, and one static Random serves every instance.
 */
using System;
using Microsoft.Xna.Framework;

namespace SimpleGame
{
    class Character
    {
        /// <summary>
        /// A single shared generator stops instances created in quick succession from getting
        /// identically seeded sequences.
        /// </summary>
        private static Random r = new Random();  
        public int health;
        public int type;
        public int age;
        /// <summary>
        /// shrink and decay are flags; update acts on them only when they equal 1.
        /// </summary>
        public int shrink;
        public int decay;
        public Rectangle locSize;
        public Vector2 speed = new Vector2();
        public float rotation;
        public float rotspeed;
        /// <summary>
        /// Type codes stored in type; GameState passes TYPE_LEVEL, TYPE_COMBO and TYPE_BONUS to
        /// GameEngine.showInfo.
        /// </summary>
        public static int TYPE_BAD = 0;
        public static int TYPE_SMOKE = 1;
        public static int TYPE_FIRE = 2;
        public static int TYPE_COMBO = 3;
        public static int TYPE_LEVEL = 4;
        public static int TYPE_BONUS = 5;
        public static int TYPE_STAR = 6;
        public static int TYPE_SHIELD = 7;
        public static int TYPE_EXPLODE = 8;


        public Character(int type)
        {

            this.locSize = new Rectangle(0, 0, 100, 100);
            this.health = 100;
            this.type = type;
        }

        internal void randomiseLocation(int w, int h)
        {
            // Side length is 50 to 99.
            int size = r.Next(50)+50;
            // X falls in -w/2 to w/2-1; Y is minus the height the rectangle had before this call,
            // 100 after construction.
            this.locSize = new Rectangle(r.Next(w) - w / 2, (-this.locSize.Height), size, size);
            // Each speed component is 1 to 5.
            this.speed.X = r.Next(5) + 1;
            this.speed.Y = r.Next(5) + 1;
            // Spin per update is in [0, 0.125).
            rotspeed = (float)(r.NextDouble() / 8);
        }

        public bool update(int w,int h)
        {
            // The int casts truncate, so a speed of 1.98 moves 1 pixel and anything below 1 moves
            // nothing.
            this.locSize.Y += (int)this.speed.X;
            this.locSize.X += (int)this.speed.Y;
            age++;
            this.rotation += this.rotspeed;

            // Decay pulls each speed component 0.02 toward zero per update.
            if(this.decay == 1){
                if (this.speed.X > 0)
                    this.speed.X -= 0.02f;
                if (this.speed.X < 0)
                    this.speed.X += 0.02f;
                if (this.speed.Y > 0)
                    this.speed.Y -= 0.02f;
                if (this.speed.Y < 0)
                    this.speed.Y += 0.02f;

               
            }
            // Width and height each lose 1 per update, and removal happens only once both reach 0.
            if (this.shrink == 1)
            {
                if (this.locSize.Width > 0)
                    this.locSize.Width--;
                if (this.locSize.Height > 0)
                    this.locSize.Height--;
                if (this.locSize.Width == 0 && this.locSize.Height == 0)
                {
                    return true;
                }
            }

            // Removal after 1000 updates or once Y passes three heights below h, e.g. h=600 and
            // height 50 means Y>750.
            if (this.age > 1000 || this.locSize.Y > h + this.locSize.Height*3)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The lower-bound checks run last, so an object wider than the area ends at X=0.
        /// </summary>
        internal void bound(int width, int height)
        {
            if (locSize.X > width - locSize.Width)
                locSize.X = width - locSize.Width;
            if (locSize.Y > height - locSize.Height)
                locSize.Y = height - locSize.Height;
            if (locSize.X < 0)
                locSize.X = 0;
            if (locSize.Y < 0)
                locSize.Y = 0;

           }
    }
}
