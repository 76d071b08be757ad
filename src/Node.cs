/*
 * A board tile holding a colour, a direction code and a size with a shrinking flag. GameState
 * treats a tile as matchable only when it is not shrinking and its size exceeds 0.99.
 */
namespace SimpleGame
{
    class Node
    {
        public const int DIR_UP = 0;
        public const int DIR_LEFT = 1;
        public const int DIR_DOWN = 2;
        public const int DIR_RIGHT = 3;
        public bool shrinking = false;
        public int direction;
        public int colour;
        public float size = 1;


        public Node(int colour)
        {
            this.colour = colour;
        
        }

        public Node(int col, int dir)
        {
            this.colour = col;
            this.direction = dir;

        }
        /// <summary>
        /// Copies only direction and colour, so size and shrinking start at their defaults.
        /// </summary>
        public Node(Node n)
        {
            this.direction = n.direction;
            this.colour = n.colour;
        }


    }
}
