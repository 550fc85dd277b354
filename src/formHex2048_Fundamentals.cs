/*
 * Runs a hexagonal-grid merge game on a single picture box, driven by a mode property whose setter
 * starts each phase. A new game clears the board and drops four to six random tiles that fly in
 * over ten timer ticks. After that, every change runs a flood fill that looks for four or more
 * connected equal values, flashes that group, collapses it into one tile two levels higher, and
 * repeats until no group remains. The player selects a tile and clicks an empty cell, and a
 * breadth-first search walks the tile there one cell per tick. A move with no merge brings new
 * tiles, while a merge hands the turn straight back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Hex_2048_fundamentals
{
  public partial class formHex2048_Fundamentals : Form
  {
    /// <summary>
    /// Static so classTile_New can read its size; szTile and rnd are static for the same reason,
    /// since TileCenter and RND_GetInt are called from there.
    /// </summary>
    public static PictureBox picGame = new PictureBox();
    static Size szTile = new Size();
    static Random rnd = new Random();

    /// <summary>
    /// Game phases; assigning eMode runs the entry action of the phase, and the timer handlers
    /// advance from one phase to the next.
    /// </summary>
    enum enuMode
    {
      idle,
      MovingTile,
      AddingTiles,
      GatherLikeTiles,
      FlashLikeTiles,
      RemoveLikeTiles,
      RemoveFinalTile,
      NewGame,
      GameOver,
      _num
    }

    bool bolNewTiles_p = false;
    /// <summary>
    /// Set true when tiles are added and cleared when play returns to idle; GatherLikeTiles uses it
    /// to tell a fresh batch from a player move. Each change is shown in the window title.
    /// </summary>
    bool bolNewTiles
    {
      get { return bolNewTiles_p; }
      set
      {
        if (bolNewTiles_p == value)
          return;

        bolNewTiles_p = value;
        this.Text = "bolNewTiles =" + bolNewTiles.ToString();
      }
    }

    enuMode eMode_p = enuMode.GameOver;
    /// <summary>
    /// The setter has no equality check, so assigning the same mode again reruns its action.
    /// eMode_p is stored before the switch, so a mode assigned from inside an action (NewGame sets
    /// AddingTiles, GatherLikeTiles sets its successor) is the one that remains.
    /// </summary>
    enuMode eMode
    {
      get { return eMode_p; }
      set
      {
        eMode_p = value;
        switch (eMode_p)
        {
          case enuMode.idle:
            break;

          case enuMode.AddingTiles:
            bolNewTiles = true;
            AddRndTiles();
            break;
          case enuMode.GatherLikeTiles:
            GatherLikeTiles();
            break;
          case enuMode.FlashLikeTiles:
            // Six 300 ms highlight ticks, alternately hiding and showing the group, pass before it
            // is merged.
            intCounter_FlashTiles = 6;
            break;
          case enuMode.RemoveLikeTiles:
            RemoveLikeTiles();
            break;
          case enuMode.NewGame:
            NewGame();
            break;
          case enuMode.GameOver:
            break;
          case enuMode.RemoveFinalTile:
            // Ten ticks shrink the red ring from full size to nothing, then the tile is cleared and
            // gathering runs again, which returns play to idle.
            intCounter_RemoveTile = 10;
            break;
          case enuMode.MovingTile:
            MoveSelectedTile();
            break;
        }

        
      }
    }

    /// <summary>
    /// Indexed by tile value: 0 is an empty cell, and values 1 to 14 each pick a tile color.
    /// </summary>
    Color[] clrArray = new Color[]{Color.LightGray,
                                                   Color.Blue,
                                                   Color.Red,
                                                   Color.Green,
                                                   Color.Magenta,
                                                   Color.LightGreen,
                                                   Color.Yellow,
                                                   Color.LightPink,
                                                   Color.Purple,
                                                   Color.Orchid,
                                                   Color.LightBlue,
                                                   Color.DarkRed,
                                                   Color.Orange,
                                                   Color.DarkBlue,
                                                   Color.DarkOrange
                                                   };

    /// <summary>
    /// Windows Forms timers raise Tick on the UI thread, so ticks and mouse events share the board
    /// without locking; handlers turn their own timer off while working and back on to continue.
    /// </summary>
    Timer tmrAddingTiles = new Timer();
    Timer tmrGatherLikeTiles = new Timer();
    Timer tmrHighlight = new Timer();
    Timer tmrMoveSelectedTile = new Timer();

    Font fnt = new Font("ms sans-serif", 12);
    /// <summary>
    /// Five columns by eight rows; intArray and every grid point are indexed [column, row].
    /// </summary>
    Size szGame = new Size(5, 8);

    List<classTile_New> lstTilesNew = new List<classTile_New>();
    List<Point> lstTilesGathered = new List<Point>();

    /// <summary>
    /// Cell values in log form: 0 is empty and v shows 2^(v-1). The array stays 0×0 until NewGame
    /// sizes it.
    /// </summary>
    int[,] intArray = new int[0, 0];
    int intCounter_AddTile = 0;
    int intCounter_RemoveTile = 0;
    int intCounter_FlashTiles = 0;
    /// <summary>
    /// The cell left by the last merge, used by the shrinking-ring animation.
    /// </summary>
    Point ptTileFinal = new Point(-1, -1);

    bool bolHighlight = false;
    Point ptTileHighlight_p = new Point(-1, -1);
    Point ptTileHighLight
    {
      get { return ptTileHighlight_p; }
      set
      {
        if (ptTileHighlight_p.X == value.X && ptTileHighlight_p.Y == value.Y)
          return;

        ptTileHighlight_p = value;
      }
    }
    Point ptTileSelected_p = new Point(-1, -1);
    /// <summary>
    /// The tile the player picked; it follows the tile as it moves, so a merge keeps the moved
    /// tile's cell.
    /// </summary>
    Point ptTileSelected
    {
      get { return ptTileSelected_p; }
      set
      {
        if (ptTileSelected_p.X == value.X && ptTileSelected_p.Y == value.Y)
          return;

        ptTileSelected_p = value;
      }
    }

    bool bolActivated = false;

    List<Point> lstPtMove = new List<Point>();
    /// <summary>
    /// Neighbor offsets indexed by column parity, filled on first use by move.
    /// </summary>
    List<List<Point>> lstPtMoveDir = new List<List<Point>>(); //0. even x, 1. odd x

    /// <summary>
    /// Set when a group is found, so GatherLikeTiles knows a merge happened this turn and returns
    /// to idle without adding tiles.
    /// </summary>
    bool bolTilesGathered = false;

    public formHex2048_Fundamentals()
    {
      InitializeComponent();
      this.Controls.Add(picGame);
      picGame.Dock = DockStyle.Fill;
      picGame.MouseMove += PicGame_MouseMove;
      picGame.MouseClick += PicGame_MouseClick;
      picGame.MouseDown += PicGame_MouseDown;
      picGame.MouseUp += PicGame_MouseUp;

      // 100 ms per animation step; the 300 ms highlight timer runs for the life of the form and
      // also drives flashing and the final-tile ring.
      tmrAddingTiles.Interval = tmrGatherLikeTiles.Interval = tmrMoveSelectedTile.Interval = 100;
      tmrHighlight.Interval = 300;
      tmrAddingTiles.Tick += TmrAddingTiles_Tick;
      tmrGatherLikeTiles.Tick += TmrGatherLikeTiles_Tick;
      tmrHighlight.Tick += TmrHighlight_Tick;
      tmrMoveSelectedTile.Tick += TmrMoveSelectedTile_Tick;

      tmrHighlight.Enabled = true;

      SizeChanged += formHex2048_Fundamentals_SizeChanged;
      Activated += formHex2048_Fundamentals_Activated;
    }

    /// <summary>
    /// Opposite direction in move's numbering: 1 (upper right) gives 4 (lower left), and 5 gives 2.
    /// </summary>
    int DirReverse(int dir)
    {
      return (dir + 3) % 6;
    }

    /// <summary>
    /// Moves the tile one cell along lstPtMove per tick by copying its value and clearing the old
    /// cell; after the last step the new position is checked for groups.
    /// </summary>
    private void TmrMoveSelectedTile_Tick(object sender, EventArgs e)
    {

      tmrMoveSelectedTile.Enabled = false;
      intArray[lstPtMove[0].X, lstPtMove[0].Y] = intArray[ptTileSelected.X, ptTileSelected.Y];
      intArray[ptTileSelected.X, ptTileSelected.Y] = 0;
      ptTileSelected = lstPtMove[0];
      lstPtMove.RemoveAt(0);
      picGame.Image = DrawGame();
      if (lstPtMove.Count == 0)
        eMode = enuMode.GatherLikeTiles;
      else
        tmrMoveSelectedTile.Enabled = true;
    }

    private void TmrHighlight_Tick(object sender, EventArgs e)
    {
      // Each tick redraws the whole frame with the blink phase flipped, then draws the overlays on
      // top.
      bolHighlight = !bolHighlight;
      Bitmap bmp = DrawGame();

      // While flashing, only the gathered group blinks, and a final tile only gets its ring; in
      // every other mode the hover and selected cells get an outline.
      switch(eMode)
      {
        case enuMode.FlashLikeTiles:

          for (int i = 0; i < lstTilesGathered.Count; i++)
          {
            Highlight(ref bmp, lstTilesGathered[i], bolHighlight);
          }
          // Six ticks give three hide/show cycles.
          intCounter_FlashTiles--;
          if (intCounter_FlashTiles <= 0)
            eMode = enuMode.RemoveLikeTiles;

          picGame.Image = bmp;
          break;

        case enuMode.RemoveFinalTile:
          Highlight(ref bmp, ptTileFinal, bolHighlight);
          picGame.Image = bmp;
          break;

        default:
          Highlight(ref bmp, ptTileHighLight, bolHighlight);
          Highlight(ref bmp, ptTileSelected, bolHighlight);

          picGame.Image = bmp;
          
          break;
      }
    }

    private void PicGame_MouseUp(object sender, MouseEventArgs e)
    {
      
    }

    private void PicGame_MouseDown(object sender, MouseEventArgs e)
    {
      
    }

    /// <summary>
    /// Clicking a tile selects it. Clicking an empty cell while an occupied tile is selected starts
    /// a move, and the path search takes its target from ptTileHighLight, the cell set by the last
    /// MouseMove, rather than from pt.
    /// </summary>
    private void PicGame_MouseClick(object sender, MouseEventArgs e)
    {
      if (eMode == enuMode.idle)
      {
        Point pt = Tile_FromPoint(new Point(e.X, e.Y));
        if (TileInBounds(pt))
        {
          if (intArray[pt.X, pt.Y] != 0)
            ptTileSelected = pt;
          else
          {
            //move
            if (TileInBounds(ptTileSelected))
              if (intArray[ptTileSelected.X, ptTileSelected.Y] != 0)
                eMode = enuMode.MovingTile;
          }
        }
      }
    }

    private void PicGame_MouseMove(object sender, MouseEventArgs e)
    {
      ptTileHighLight = Tile_FromPoint(new Point(e.X, e.Y));
    }

    /// <summary>
    /// Runs once: by the first activation the picture box has its real size, so tiles are sized
    /// before the board is first drawn.
    /// </summary>
    private void formHex2048_Fundamentals_Activated(object sender, EventArgs e)
    {
      if (bolActivated) return;
      TileSize_Set();
      eMode = enuMode.NewGame;
      bolActivated = true;
    }

    private void formHex2048_Fundamentals_SizeChanged(object sender, EventArgs e)
    {
      TileSize_Set();
      picGame.Image = DrawGame();
    }

    /// <summary>
    /// Breadth-first search over empty cells from the selected tile to the hovered cell, storing
    /// each cell's step count in intIndex_Array (-1 means unvisited). Returns the steps in order,
    /// excluding the start and ending at the target, or an empty list if the target cannot be
    /// reached through empty cells.
    /// </summary>
    List<Point> MoveSelectedTile_BFS()
    {
      Point ptTo = ptTileHighLight;
      Point ptTileFrom = ptTileSelected;
      int[,] intIndex_Array = new int[szGame.Width, szGame.Height];
      for (int i = 0; i < szGame.Width; i++)
      {
        for (int j = 0; j < szGame.Height; j++)
          intIndex_Array[i, j] = -1;
      }
      var lstPt = new List<Point>();  //breadth first search
      lstPt.Add(ptTileFrom);
      intIndex_Array[ptTileFrom.X, ptTileFrom.Y] = 0;
      int intIndex = 0;
      bool bolFound = false;

      // lstPt is used as a FIFO queue; clearing it when the target is found ends this loop as well
      // as the inner break.
      while (lstPt.Count > 0)
      {
        var pt = lstPt[0];
        lstPt.RemoveAt(0);
        intIndex = intIndex_Array[pt.X, pt.Y];
        for (int i = 0; i < 6; i++)
        {
          var ptNext = move(pt, i);
          if (TileInBounds(ptNext))
          {
            if (intIndex_Array[ptNext.X, ptNext.Y] < 0) //not processed
            {
              if (intArray[ptNext.X, ptNext.Y] == 0) //not occupied
              {
                intIndex_Array[ptNext.X, ptNext.Y] = intIndex + 1;
                if (ptNext.X == ptTo.X && ptNext.Y == ptTo.Y)
                {
                  bolFound = true;
                  lstPt.Clear();
                  break; //found path
                }
                lstPt.Add(ptNext);
              }
            }
          }
        }
      }

      //no valid move
      if (bolFound == false)
        return new List<Point>();


      //trace the path
      intIndex = intIndex_Array[ptTo.X, ptTo.Y];
      // Walks back from the target to any neighbor whose count is one lower until the start is
      // reached. Example: start (0,0) and target (0,2) via (0,1) give counts 0, 1, 2 and the trace
      // [(0,2),(0,1),(0,0)]; reversed with the start dropped, this yields [(0,1),(0,2)].
      List<Point> lstPtMove = new List<Point>();
      lstPtMove.Add(ptTo);
      Point ptTrace = ptTo;
      while (ptTrace.X != ptTileFrom.X || ptTrace.Y != ptTileFrom.Y)
      {
        for (int i = 0; i < 6; i++)
        {
          var ptNext = move(ptTrace, i);
          if (TileInBounds(ptNext))
          {
            if (intIndex_Array[ptNext.X, ptNext.Y] == intIndex - 1)
            {
              lstPtMove.Add(ptNext);
              ptTrace = ptNext;
              intIndex -= 1;
              break; //found path
            }
          }
        }
      }
      lstPtMove.Reverse();
      lstPtMove.RemoveAt(0);
      return lstPtMove;
    }

    /// <summary>
    /// Starts the step timer when a path exists; otherwise play returns to idle with the selection
    /// kept.
    /// </summary>
    void MoveSelectedTile()
    {
      lstPtMove = MoveSelectedTile_BFS();
      if (lstPtMove.Count > 0)
        tmrMoveSelectedTile.Enabled = true;
      else
        eMode = enuMode.idle;
    }
    /// <summary>
    /// Picks the largest square tile that fits the picture box, leaving room for the half-tile drop
    /// of odd columns. The height-bound branch divides by rows plus 1.5; the width-bound branch
    /// starts from width per column and shrinks until rows plus one tile fit. Example: an 800×450
    /// box with a 5×8 grid has 1.6 &gt; 0.5625, so the tile is (int)(450/9.5) = 47.
    /// </summary>
    void TileSize_Set()
    {
      double dblRatio = (double)szGame.Height / szGame.Width;
      double dblRatio_C = (double)picGame.Height / picGame.Width;

      int intTileSize = 0;
      if (dblRatio > dblRatio_C)
      {
        intTileSize = (int)(picGame.Height / (1.5 + szGame.Height));
      }
      else
      {
        intTileSize = picGame.Width / szGame.Width;
        while (intTileSize * (1 + szGame.Height) > picGame.Height)
          intTileSize--;
      }
      szTile = new Size(intTileSize, intTileSize);
    }

    private void TmrGatherLikeTiles_Tick(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Counts down from intNumSteps. Ticks that leave the counter above zero move the flying tiles
    /// (nine moves for ten steps). The tick that reaches zero writes each new tile's value into
    /// intArray and checks for groups.
    /// </summary>
    private void TmrAddingTiles_Tick(object sender, EventArgs e)
    {
      tmrAddingTiles.Enabled = false;
      intCounter_AddTile--;
      if (intCounter_AddTile > 0)
      {
        AddTiles_Animate();
        tmrAddingTiles.Enabled = true;
      }
      else
      {
        for (int i = 0; i < lstTilesNew.Count; i++)
        {
          var tile = lstTilesNew[i];
          intArray[tile.pt.X, tile.pt.Y] = tile.Value;
        }
        picGame.Image = DrawGame();
        eMode = enuMode.GatherLikeTiles;
      }
    }

    void AddTiles_Animate()
    {
      for (int i = 0; i < lstTilesNew.Count; i++)
        lstTilesNew[i].Move();

      picGame.Image = DrawGame();
    }
    /// <summary>
    /// Needs TileSize_Set to have run; the new empty array is drawn before tiles start arriving.
    /// </summary>
    void NewGame()
    {
      intArray = new int[szGame.Width, szGame.Height];
      picGame.Image = DrawGame();
      eMode = enuMode.AddingTiles;
    }
    static public int RND_GetInt(int intMax)
    {
      return RND_GetInt(0, intMax);
    }
    /// <summary>
    /// Returns intMin up to intMax-1 by reducing the scaled double modulo the range. Example:
    /// RND_GetInt(3) computes (int)(3*1024*r) % 3, which gives 0, 1 or 2.
    /// </summary>
    static public int RND_GetInt(int intMin, int intMax)
    {
      int intDelta = intMax - intMin;
      int intRand = ((int)(intDelta * 1024 * rnd.NextDouble())) % intDelta;
      return intMin + intRand;
    }
    int NumEmptyTiles()
    {
      int intReturn = 0;
      for (int i = 0; i < szGame.Width; i++)
        for (int j = 0; j < szGame.Height; j++)
          if (intArray[i, j] == 0)
            intReturn++;
      return intReturn;
    }

    /// <summary>
    /// Queues four to six new tiles at distinct empty cells, capped at the number of empty cells,
    /// and starts their fly-in. Values are written to the board only when the animation ends, so
    /// during it those cells still read as empty.
    /// </summary>
    void AddRndTiles()
    {
      int intNum = 4 + RND_GetInt(3);

      //lmt
      int intNumEmptyTiles = NumEmptyTiles();
      if (intNum > intNumEmptyTiles)
        intNum = intNumEmptyTiles;

      lstTilesNew.Clear();
      while (intNum > 0)
      {
        int intX = RND_GetInt(szGame.Width);
        int intY = RND_GetInt(szGame.Height);
        // Redraws random cells until one is found that is empty and not yet taken by this batch,
        // whose tiles land only later; the cap above guarantees one exists.
        while (intArray[intX, intY] > 0 || lstTilesNew.Exists(tileNew => tileNew.pt == new Point(intX, intY)))
        {
          intX = RND_GetInt(szGame.Width);
          intY = RND_GetInt(szGame.Height);
        }

        //add tile
        var tile = new classTile_New(new Point(intX, intY));
        lstTilesNew.Add(tile);
        intNum--;
      }

      // Ten ticks of the add timer, matching the step size each tile computed.
      intCounter_AddTile = classTile_New.intNumSteps;
      tmrAddingTiles.Enabled = true;
    }


    /// <summary>
    /// Top-left pixel of a cell's square: columns are szTile.Width apart and odd columns are pushed
    /// down half a tile. Example: with width 40, cell (3,2) gives (120, 80+20) = (120,100).
    /// </summary>
    static public Point TileTL(Point ptTile)
    {
      int x = ptTile.X * szTile.Width;
      int y = ptTile.Y * szTile.Width + (ptTile.X % 2 == 1 ? szTile.Width / 2 : 0);
      return new Point(x, y);
    }

    static public Point TileCenter(Point ptTile)
    {
      Point ptTL = TileTL(ptTile);
      return new Point(ptTL.X + szTile.Width / 2, ptTL.Y + szTile.Height / 2);
    }


    /// <summary>
    /// Inverse of TileTL on the square bounding boxes. Adding one tile before dividing and
    /// subtracting one afterwards stops small negative offsets from truncating toward zero into
    /// column or row 0. Example: with width 40, point (130,110) gives column 170/40-1 = 3, which is
    /// odd, so row (110+40-20)/40-1 = 2. Coordinates past the grid become -1.
    /// </summary>
    Point Tile_FromPoint(Point pt)
    {
      int intX = (pt.X + szTile.Width) / szTile.Width - 1;
      int intY = (pt.Y + szTile.Height - (intX % 2 == 1 ? szTile.Width / 2 : 0)) / szTile.Width - 1;

      if (intX >= szGame.Width) intX = -1;
      if (intY >= szGame.Height) intY = -1;

      return new Point(intX, intY);

    }

    /// <summary>
    /// Value v displays 2^(v-1): 1 shows "1", 3 shows "4" and 12 shows "2048"; empty cells show
    /// nothing.
    /// </summary>
    string Text_Get(int intTileValue)
    {
      if (intTileValue <= 0)
        return "";
      return ((int)Math.Pow(2, intTileValue - 1)).ToString();
    }

    /// <summary>
    /// Draws the blink overlay for one cell on the current frame, chosen by mode. In
    /// RemoveFinalTile it also advances the shrink counter and clears the cell when the counter
    /// runs out, so it must be called once per highlight tick in that mode. Negative coordinates
    /// (no hover or no selection) draw nothing.
    /// </summary>
    Bitmap Highlight(ref Bitmap bmpGame, Point ptTile, bool bolHighlight)
    {
      if (ptTile.X <0 || ptTile.Y < 0) return bmpGame;

      Point ptTL = TileTL(ptTile);

      switch (eMode)
      {
        case enuMode.RemoveFinalTile:
          Point ptCenter = TileCenter(ptTile);
          // The ring diameter scales with the counter: at 10 it is a full tile, at 5 half a tile.
          Size sz = new Size(szTile.Width * intCounter_RemoveTile / 10, szTile.Height * intCounter_RemoveTile / 10);
          Point ptTLGraphics = new Point(ptCenter.X - sz.Width / 2, ptCenter.Y - sz.Height / 2);
          using (Graphics gr = Graphics.FromImage(bmpGame))
          {
            gr.DrawEllipse(new Pen(Color.Red, 3f),new RectangleF(ptTLGraphics, sz));

          }
          intCounter_RemoveTile--;
          if (intCounter_RemoveTile <= 0)
          {
            intArray[ptTile.X, ptTile.Y] = 0;
            eMode = enuMode.GatherLikeTiles;
          }

          break;

        case enuMode.FlashLikeTiles:
          // In the off phase the tile is painted over with the empty color, which makes the group
          // blink.
          if (bolHighlight == false)
          {
            using (Graphics gr = Graphics.FromImage(bmpGame))
            {
              gr.FillEllipse(new SolidBrush(clrArray[0]), new RectangleF(ptTL, szTile));

            }
          }
          break;
        default:
          //set color
          Color color = clrArray[0];
          // In the on phase the selection gets a black outline and the hover a dark gray one; in
          // the off phase the outline is redrawn in the empty color to erase it.
          if (bolHighlight)
          {
            if (ptTile.X == ptTileSelected.X && ptTile.Y == ptTileSelected.Y || eMode == enuMode.FlashLikeTiles)
              color = Color.Black;
            else
              color = Color.DarkGray;
          }
          else
            color = clrArray[0];

          using (Graphics gr = Graphics.FromImage(bmpGame))
          {
            gr.DrawEllipse(new Pen(color, 2f), new RectangleF(ptTL, szTile));

          }

          break;

      }



      return bmpGame;
    }

    /// <summary>
    /// Returns the board frame plus, while tiles are flying in, the moving tiles drawn on top.
    /// </summary>
    Bitmap DrawGame()
    {
      Bitmap bmp = DrawMap();
      switch (eMode)
      {
        case enuMode.AddingTiles:
          if (intCounter_AddTile > 0)
            DrawAddNewTiles(ref bmp);

          break;

      }

      return bmp;
    }

    void DrawAddNewTiles(ref Bitmap bmp)
    {
      using (Graphics gr = Graphics.FromImage(bmp))
      {
        // Inset by one pixel on each side to match DrawMap's tiles.
        Size sz = new Size(szTile.Width - 2, szTile.Height - 2); //positioning
        for (int i = 0; i < lstTilesNew.Count; i++)
        {
          var tile = lstTilesNew[i];
          Point ptTL = new Point(tile.ptGraphics.X + 1, tile.ptGraphics.Y + 1); //positioning
          gr.FillEllipse(new SolidBrush(clrArray[tile.Value]), new RectangleF(ptTL, sz));
          string strText = Text_Get(tile.Value);

          Size textSize = TextRenderer.MeasureText(strText, fnt);


          Point ptCenter = new Point(ptTL.X + sz.Width / 2, ptTL.Y + sz.Height / 2);
          gr.DrawString(strText, fnt, Brushes.Black, new Point(ptCenter.X - textSize.Width / 2,
                                                                            ptCenter.Y - textSize.Height / 2));
        }

      }
    }

    Bitmap DrawMap()
    {
      // Bitmap rejects a zero width or height, so a collapsed picture box still yields a 1×1
      // image.
      Bitmap bmp = new Bitmap(Math.Max(1, picGame.Width), Math.Max(1, picGame.Height));
      using (Graphics gr = Graphics.FromImage(bmp))
      {
        gr.FillRectangle(Brushes.White, new RectangleF(0, 0, bmp.Width, bmp.Height));
        Font font = new Font("ms sans-serif", 8);
        // Loops over intArray's own bounds, so the 0×0 array before the first game draws no cells.
        for (int i = 0; i < intArray.GetLength(0); i++)
          for (int j = 0; j < intArray.GetLength(1); j++)
          {
            Point ptTL = TileTL(new Point(i, j));
            int intValue = intArray[i, j];
            SolidBrush sbrush = new SolidBrush(clrArray[intValue]);
            gr.FillEllipse(sbrush, new RectangleF(new Point(ptTL.X + 1, ptTL.Y + 1), new Size(szTile.Width - 2, szTile.Height - 2)));
            sbrush.Dispose();

            if (intValue > 0)
            {
              string strText = Text_Get(intValue);

              Size textSize = TextRenderer.MeasureText(strText, fnt);


              Point ptCenter = TileCenter(new Point(i, j));
              gr.DrawString(strText, fnt, Brushes.Black, new Point(ptCenter.X - textSize.Width / 2,
                                                                                ptCenter.Y - textSize.Height / 2));
            }

            string strDebug = i.ToString() + ", " + j.ToString();
            gr.DrawString(strDebug, font, Brushes.Black, ptTL);

          }
        font.Dispose();

      }

      return bmp;
    }

    /// <summary>
    /// Neighbor of pt in direction 0 to 5, clockwise from up: up, upper right, lower right, down,
    /// lower left, upper left. Odd columns sit half a tile lower, so the diagonal offsets depend on
    /// parity: from even cell (2,3) upper right is (3,2), and from odd cell (3,3) it is (4,3).
    /// Expects a non-negative pt.X.
    /// </summary>
    Point move(Point pt, int dir)
    {
      if (lstPtMoveDir.Count == 0)
      {
        var ptList = new List<Point>();
        ptList.Add(new Point(0, -1));
        ptList.Add(new Point(1, -1));
        ptList.Add(new Point(1, 0));
        ptList.Add(new Point(0, 1));
        ptList.Add(new Point(-1, 0));
        ptList.Add(new Point(-1, -1));
        lstPtMoveDir.Add(ptList);

        ptList = new List<Point>();
        ptList.Add(new Point(0, -1));
        ptList.Add(new Point(1, 0));
        ptList.Add(new Point(1, 1));
        ptList.Add(new Point(0, 1));
        ptList.Add(new Point(-1, 1));
        ptList.Add(new Point(-1, 0));
        lstPtMoveDir.Add(ptList);
      }

      return new Point(pt.X + lstPtMoveDir[pt.X % 2][dir].X, pt.Y + lstPtMoveDir[pt.X % 2][dir].Y);
    }

    bool TileInBounds(Point pt)
    {
      return (pt.X >= 0 && pt.X < szGame.Width && pt.Y >= 0 && pt.Y < szGame.Height);
    }

    /// <summary>
    /// Flood fill from ptSeed over cells holding the same value, returning the connected group with
    /// the seed first. An empty or out-of-bounds seed gives an empty list.
    /// </summary>
    List<Point> GatherLikeTiles_BFS(Point ptSeed)
    {
      if (TileInBounds(ptSeed) == false)
        return new List<Point>();

      int[,] intGatheredTiles = new int[szGame.Width, szGame.Height];

      int intSeedValue = intArray[ptSeed.X, ptSeed.Y];
      if (intSeedValue <= 0)
        return new List<Point>(); //invalid seed point

      var lstPt = new List<Point>(); //breadth first queue, gather from this list
      lstPt.Add(ptSeed);

      var lstGathered = new List<Point>();

      while (lstPt.Count > 0)
      {
        var pt = lstPt[0];
        // Cells are marked when dequeued, and neighbors already queued, gathered or marked are
        // skipped, so each cell is examined at most once. Cells with other values are dequeued and
        // marked but not expanded.
        intGatheredTiles[pt.X, pt.Y] = 1; //store already loaded 
        lstPt.RemoveAt(0);


        int intValue = intArray[pt.X, pt.Y];
        if (intValue == intSeedValue)
        {

          if (lstGathered.Contains(pt) == false)
          {
            lstGathered.Add(pt);


            //add to list
            for (int i = 0; i < 6; i++)
            {
              var ptNext = move(pt, i);
              if (TileInBounds(ptNext))
                if (intGatheredTiles[ptNext.X, ptNext.Y] == 0)//non processed
                  if (lstPt.Contains(ptNext) == false && lstGathered.Contains(ptNext) == false)//not in breadth queue and not gathered
                    lstPt.Add(ptNext);
            }
          }
        }
      }

      return lstGathered;
    }
    /// <summary>
    /// Merges the current group into one cell two values higher, which is four times the shown
    /// number. The surviving cell is the moved tile if it is in the group, otherwise the first tile
    /// of the latest batch that is. Example: four connected cells of value 2 become one cell of
    /// value 4, shown as 8.
    /// </summary>
    void RemoveLikeTiles()
    {
      Point ptKeepConnection = new Point(-1, -1);
      if (lstTilesGathered.Contains(ptTileSelected))
        ptKeepConnection = ptTileSelected;
      else//keep connection with a new tile
      {
        for (int i = 0; i < lstTilesNew.Count; i++)
        {
          Point pt = lstTilesNew[i].pt;
          if (lstTilesGathered.Contains(pt))
          {
            ptKeepConnection = pt;
            break;
          }
        }
      }
      if (ptKeepConnection.X >= 0 && ptKeepConnection.Y >= 0) { }
      else
      {
        MessageBox.Show("fuck!!");
        eMode = enuMode.idle;
        return;
      }

      // Read before the group is cleared, since the survivor is part of the group.
      int intResult = intArray[ptKeepConnection.X, ptKeepConnection.Y] + 2;
      while (lstTilesGathered.Count > 0)
      {
        Point pt = lstTilesGathered[0];
        intArray[pt.X, pt.Y] = 0;
        lstTilesGathered.RemoveAt(0);
      }
      intArray[ptKeepConnection.X, ptKeepConnection.Y] = intResult;
      ptTileFinal = ptKeepConnection;

      // Above value 11 (2048) the tile is shown shrinking away and then cleared; otherwise gathering
      // runs again for chain merges.
      eMode = intResult > 11 ? enuMode.RemoveFinalTile : enuMode.GatherLikeTiles;

    }
    /// <summary>
    /// Scans cells column by column and acts on the first group of four or more; any further groups
    /// are found when this runs again after the merge. With no group left, play returns to idle
    /// after a batch of new tiles or a merge; after a plain move, a new batch is added instead.
    /// </summary>
    void GatherLikeTiles()
    {
      for (int i = 0; i < szGame.Width; i++)
        for (int j = 0; j < szGame.Height; j++)
        {
          lstTilesGathered = GatherLikeTiles_BFS(new Point(i, j));
          if (lstTilesGathered.Count >= 4)
          {
            eMode = enuMode.FlashLikeTiles;
            bolTilesGathered = true;
            return;
          }
        }

      if (bolNewTiles || bolTilesGathered)
      {
        eMode = enuMode.idle;
        bolNewTiles = false;
        bolTilesGathered = false;
      }
      else
        eMode = enuMode.AddingTiles;

    }




  }
}
