/*
 * Game state for a tile-matching board of Node objects, plus the player's position, score and
 * level. randomize fills the board. destroySelected acts on the cell at x,y: if it has a matching
 * full-size neighbour, destroy flood-fills that colour, marking tiles as shrinking and scoring
 * each one. checkForFailureCondition then regenerates the board when no matchable pair remains.
 * The killed counter persists across calls and feeds scoring, combos and the clean-up done by
 * resetKilled. setPlayerTarget and updatePlayerPos move the player one unit per call.
 */
using System;
using Microsoft.Xna.Framework;

namespace SimpleGame
{
    class GameState
    {
        //static information
        public static int grid_width = 9;
        /// <summary>
        /// grid is indexed [y, x], so rows (height) come first.
        /// </summary>
        public static int grid_height = 6;

        //game states
        public const int MODE_EASY = 6;
        /// <summary>
        /// Modes are colour counts: r.Next(mode) yields colours 0 to mode-1, so easy uses 6 colours
        /// and hard 4.
        /// </summary>
        public const int MODE_HARD = 4;
        public const int STATE_MENU = 0;
        public const int STATE_GAME = 1;
        public const int STATE_EXIT = 2;
        public const int STATE_INTRO= 4;
        public const int STATE_QUIT_TO_MENU = 5;
        public const int STATE_GAME_OVER = 6;

        //node information
        public const int TYPE_NONE = -1;
        public const int TYPE_RED =  0;
        public const int TYPE_GREEN= 1;
        public const int TYPE_BLUE = 2;
        public const int TYPE_YELLOW= 3;
        public const int UP = 0;
        public const int LEFT = 1;
        public const int DOWN = 2;
        public const int RIGHT = 3;
        public const int NODIR = 4;
        

        /// <summary>
        /// Upper limit on the mode randomize accepts.
        /// </summary>
        public int TYPE_MAX = GameState.MODE_EASY;
        public int state = GameState.STATE_INTRO;
        /// <summary>
        /// Colour count used whenever tiles are regenerated.
        /// </summary>
        public int dificulty = GameState.MODE_EASY;

        //game states
        public Node[,] grid = new Node[GameState.grid_height, GameState.grid_width];
        private Random r = new Random();
        public int combo_bonus = 0;

        //player 
        public float spx;
        public float spy;
        public float spv;
        public int flying = 0;
        public int shields = 0;
        /// <summary>
        /// The selected cell read by destroySelected; it must lie inside the grid before that call.
        /// </summary>
        public int x;
        public int y;
        public float playerPosX = 0;
        public float playerPosY = 0;
        public float playerTPosX = 0;
        public float playerTPosY = 0;
        public long timer = 0;
        public bool clear = false;
        public bool victory = false;
        public int level;
        public int score;
        /// <summary>
        /// Tiles marked shrinking since the last reset; it also scales each tile's score and is
        /// what destroySelected returns.
        /// </summary>
        private int killed;
        /// <summary>
        /// Holds UP, LEFT, DOWN, RIGHT or NODIR as set by updatePlayerPos.
        /// </summary>
        public int pdir = 0;



        public GameState()
        {


        }

        /// <summary>
        /// Every cell gets a new full-size Node with a random colour below mode and a random
        /// direction 0 to 3.
        /// </summary>
        internal void randomize(int mode)
        {
            if (mode > TYPE_MAX)
                throw new FormatException("mode should be less than TYPE MAX use either MODE_EASY or MODE_HARD for useful numbers");
            
            for (int x = 0; x < GameState.grid_width; x++)
            {
                for (int y = 0; y < GameState.grid_height; y++)
                {
                    this.grid[y, x] = new Node(r.Next(mode));
                    this.grid[y, x].direction = r.Next(4);
                }
            }
        }

        /// <summary>
        /// Tiles that are shrinking with size at most 0.02 become new random tiles at size 0, so
        /// they stay unmatchable until their size exceeds 0.99.
        /// </summary>
        internal void resetKilled()
        {
            for (int x = 0; x < GameState.grid_width; x++)
            {
                for (int y = 0; y < GameState.grid_height; y++)
                {
                    if(grid[y,x].shrinking == true && grid[y,x].size <=0.02f){
                        this.grid[y, x] = new Node(r.Next(this.dificulty));
                        this.grid[y, x].direction = r.Next(4);
                        this.grid[y, x].size = 0;
                    }
                }
            }
        }


        public int destroySelected()
        {
            int matching_neighbours = 0;
            // Counts same-coloured neighbours that are full size and not shrinking, the ones destroy
            // clears. A lone tile (count 0) is not cleared and scores nothing.
            if (this.y < GameState.grid_height -1 && this.grid[this.y+1,this.x].colour == this.grid[this.y, this.x].colour && this.grid[this.y + 1, this.x].shrinking == false && this.grid[this.y + 1, this.x].size > 0.99f)
                matching_neighbours++;
            if (this.y > 0 && this.grid[this.y - 1, this.x].colour == this.grid[this.y, this.x].colour && this.grid[this.y - 1, this.x].shrinking == false && this.grid[this.y - 1, this.x].size > 0.99f)
                matching_neighbours++;
            if (this.x < GameState.grid_width-1 && this.grid[this.y, this.x+1].colour == this.grid[this.y, this.x].colour && this.grid[this.y, this.x + 1].shrinking == false && this.grid[this.y, this.x + 1].size > 0.99f)
                matching_neighbours++;
            if (this.x >  0 && this.grid[this.y, this.x-1].colour == this.grid[this.y, this.x].colour && this.grid[this.y, this.x - 1].shrinking == false && this.grid[this.y, this.x - 1].size > 0.99f)
                matching_neighbours++;

            // Returns before touching killed or score.
            if (matching_neighbours < 1)
                return 0;

            // killed carries over between calls until it passes 5: 3 cleared earlier plus 4 now
            // gives 7, which triggers the combo below.
            if(killed>5)
            {
                this.killed = 0;
                this.resetKilled();
            }

            this.destroy(this.grid[this.y, this.x].colour, this.x ,this.y);
            // Runs after destroy so the newly marked tiles no longer count as pairs.
            this.checkForFailureCondition();
            if (killed > 6)
            {
                GameEngine.avatarClap();
                this.combo_bonus++;
                // Every third combo shows TYPE_BONUS and the others show TYPE_COMBO.
                if (this.combo_bonus % 3 == 0)
                {
                    GameEngine.showInfo(Character.TYPE_BONUS);
                }else{
                    GameEngine.showInfo(Character.TYPE_COMBO); 
                }

            }

            return this.killed;
        }

        /// <summary>
        /// A recursive flood fill marks each tile before recursing, so no cell is visited twice.
        /// Out-of-range coordinates, other colours and tiles that are shrinking or not full size
        /// all stop the fill.
        /// </summary>
        public void destroy(int col, int x, int y)
        {
            
            if(x<0 || x > GameState.grid_width -1 ) 
               return;

            if(y<0 || y > GameState.grid_height -1)
                return;

            if (this.grid[y, x].colour == col && this.grid[y, x].shrinking == false && this.grid[y, x].size > 0.99f)
            {
                this.grid[y, x].shrinking = true;
                // Truncated per-tile score: with killed=2 and level=1, (2*0.5+1)*(1*0.3+1)=2.6
                // gives 2.
                this.score+=(int)(((killed * 0.5) + 1) *((level * 0.3)+1));
                this.scoreAndLevel();
                this.killed++;
                
                destroy(col, x+1, y);
                destroy(col, x, y+1);
                destroy(col, x-1, y);
                destroy(col, x, y-1);
            }
        }
        public void scoreAndLevel()
        {
            // The level is score/100 in whole numbers and only ever rises, staying below 100. If a
            // gain skips several levels, only the new level is tested for a multiple of 5.
            int newLevel = (score/100);
            if (level < newLevel && newLevel < 100)
            {
                GameEngine.showInfo(Character.TYPE_LEVEL);
                this.level = newLevel;
                GameEngine.avatarDance();
                if (level % 5 == 0)
                    GameEngine.fuel();
            }
        }

        /// <summary>
        /// Returns at the first full-size, non-shrinking tile with a matching full-size neighbour.
        /// If none is found, the board is regenerated, 100 points are awarded and a sound cue
        /// plays.
        /// </summary>
        private void checkForFailureCondition()
        {
            for (int x = 0; x < GameState.grid_width; x++)
            {
                for (int y = 0; y < GameState.grid_height; y++)
                {
                    if (this.grid[y, x].shrinking == false && this.grid[y, x].size > 0.99f)
                    {
                        if (y < GameState.grid_height - 1 && this.grid[y, x].colour == this.grid[y + 1, x].colour && this.grid[y + 1, x].shrinking == false && this.grid[y + 1, x].size > 0.99f)
                        {
                            return;
                        }
                        if (y > 1 && this.grid[y, x].colour == this.grid[y - 1, x].colour && this.grid[y - 1, x].shrinking == false && this.grid[y - 1, x].size > 0.99f)
                        {
                            return;
                        }
                        if (x < GameState.grid_width-1 && this.grid[y, x].colour == this.grid[y, x + 1].colour && this.grid[y, x + 1].shrinking == false && this.grid[y, x + 1].size > 0.99f)
                        {
                            return;
                        }
                        if (x > 1 && this.grid[y, x].colour == this.grid[y, x - 1].colour && this.grid[y, x - 1].shrinking == false && this.grid[y, x - 1].size > 0.99f)
                        {
                            return;
                        }

                    }
                }
            }
            this.randomize(this.dificulty);
            // Added without calling scoreAndLevel, so the level catches up only when the next tile
            // scores.
            this.score += 100;
            GameEngine.soundBank.PlayCue("meltdownmoon");
        }

        internal void setPlayerTarget(int x, int y)
        {
            this.playerTPosX = x;
            this.playerTPosY = y;
            

        }

        /// <summary>
        /// Each call steps 1 unit along X until within 0.1 of the target, then along Y. From (0,0)
        /// toward (2,1) that gives RIGHT, RIGHT, DOWN, then NODIR.
        /// </summary>
        internal void updatePlayerPos()
        {
            float xdiff = (playerTPosX - playerPosX);
            float ydiff =( playerTPosY - playerPosY);


            if (xdiff > 0.1)
            {
                pdir = RIGHT;
                this.playerPosX += 1;
                return;
            }
            if (xdiff < -0.1)
            {
                pdir = LEFT;
                this.playerPosX -= 1;
                return;
            }
            if (ydiff > 0.1)
            {
                pdir = DOWN;
                this.playerPosY += 1;
                return;
            }
            if (ydiff < -0.1)
            {
                pdir = UP;
                this.playerPosY -= 1;
                return;
            }

            this.pdir = NODIR;

        }
    }




}
