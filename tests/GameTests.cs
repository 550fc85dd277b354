/*
 * xUnit tests that play the real Hex 2048 form by calling its private handlers through reflection,
 * with no message loop running. Get, Set and Call reach its fields, properties and methods by
 * name. Raise and Mouse pass the senders and event arguments the host would pass. RunTimer stands
 * in for a running timer by calling its Tick handler until the form disables that timer.
 * StartWithBoard brings a fresh game to idle and then swaps in a board the test chooses.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Hex_2048_fundamentals.Tests
{
  /// <summary>
  /// Plays the real form through its own handlers, raised as the WinForms host would raise them.
  /// </summary>
  public class GameTests
  {
    /// <summary>
    /// Static and non-public flags are included so one lookup finds static or instance members of
    /// any visibility.
    /// </summary>
    const BindingFlags flgMembers = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
    /// <summary>
    /// xUnit builds a new GameTests for each Fact, so each test gets its own form.
    /// </summary>
    formHex2048_Fundamentals frm = new formHex2048_Fundamentals();

    public GameTests()
    {
      // A seeded generator makes the start drop and later drops repeat on every run; the
      // constructor runs before any test raises Activated.
      Set("rnd", new Random(10));
    }

    object Get(string strName)
    {
      // Fields are tried first, then properties; a name that is neither makes GetProperty return
      // null and the test fails with an exception.
      var fld = typeof(formHex2048_Fundamentals).GetField(strName, flgMembers);
      if (fld != null)
        return fld.GetValue(frm);
      return typeof(formHex2048_Fundamentals).GetProperty(strName, flgMembers).GetValue(frm);
    }

    void Set(string strName, object value)
    {
      typeof(formHex2048_Fundamentals).GetField(strName, flgMembers).SetValue(frm, value);
    }

    object Call(string strName, params object[] args)
    {
      return typeof(formHex2048_Fundamentals).GetMethod(strName, flgMembers).Invoke(frm, args);
    }

    string Mode
    {
      // The enum value's name is compared, so tests check modes as strings such as "idle".
      get { return Get("eMode").ToString(); }
    }

    int[,] Board
    {
      get { return (int[,])Get("intArray"); }
    }

    void Raise(string strHandler)
    {
      // Form-level events are raised with the form as sender and no event data.
      Call(strHandler, frm, EventArgs.Empty);
    }

    void Mouse(string strHandler, Point pt)
    {
      // Pointer events come from the picture box with a single left-button click and no wheel
      // delta.
      Call(strHandler, formHex2048_Fundamentals.picGame, new MouseEventArgs(MouseButtons.Left, 1, pt.X, pt.Y, 0));
    }

    /// <summary>
    /// Moves the pointer to the cell's centre and clicks there.
    /// </summary>
    void Click(Point ptTile)
    {
      Point pt = formHex2048_Fundamentals.TileCenter(ptTile);
      Mouse("PicGame_MouseMove", pt);
      Mouse("PicGame_MouseClick", pt);
    }

    /// <summary>
    /// Raises the timer's Tick handler for as long as the form keeps that timer running.
    /// </summary>
    int RunTimer(string strTimer, string strHandler)
    {
      int intTicks = 0;
      // Tick handlers are called directly, so Enabled is only a flag the form sets and clears. A
      // handler that never clears it would keep this loop running.
      while (((Timer)Get(strTimer)).Enabled)
      {
        Raise(strHandler);
        intTicks++;
      }
      return intTicks;
    }

    int CountTiles()
    {
      return Board.Cast<int>().Count(intValue => intValue != 0);
    }

    /// <summary>
    /// Starts a game, lets its drop land, then lays the given tiles on an otherwise empty board.
    /// </summary>
    void StartWithBoard(params int[] intTiles)
    {
      Raise("formHex2048_Fundamentals_Activated");
      RunTimer("tmrAddingTiles", "TmrAddingTiles_Tick");
      // The dropped tiles must have landed before the board is replaced, or a later tick could
      // still write them into the new array.
      Assert.Equal("idle", Mode);
      var intBoard = new int[5, 8];
      // Tiles come in triples of first index, second index and value, so (3, 4, 2) puts a 2 at
      // [3,4].
      for (int i = 0; i < intTiles.Length; i += 3)
        intBoard[intTiles[i], intTiles[i + 1]] = intTiles[i + 2];
      // The whole array is replaced, so the tiles from the start drop are gone.
      Set("intArray", intBoard);
    }

    [Fact]
    public void StartDropsFourToSixTilesOnce()
    {
      // The highlight timer runs from construction on, before the first game sizes the board.
      Raise("TmrHighlight_Tick");
      Raise("formHex2048_Fundamentals_Activated");
      Assert.Equal("AddingTiles", Mode);
      Assert.True(((Size)Get("szTile")).Width > 0);
      var lstTiles = (List<classTile_New>)Get("lstTilesNew");
      int intStartX = lstTiles[0].ptGraphics.X;
      Raise("TmrAddingTiles_Tick");
      // One tick moves the first new tile left on screen. The board stays empty until the drop has
      // landed.
      Assert.True(lstTiles[0].ptGraphics.X < intStartX);
      Assert.Equal(0, CountTiles());

      RunTimer("tmrAddingTiles", "TmrAddingTiles_Tick");
      Assert.Equal("idle", Mode);
      Assert.InRange(CountTiles(), 4, 6);
      // Each entry in the drop list becomes exactly one filled cell.
      Assert.Equal(lstTiles.Count, CountTiles());
      Assert.All(Board.Cast<int>().Where(intValue => intValue != 0), intValue => Assert.InRange(intValue, 1, 3));

      var intBefore = (int[,])Board.Clone();
      // A second activation must neither restart the game nor touch the board.
      Raise("formHex2048_Fundamentals_Activated");
      Assert.Equal("idle", Mode);
      Assert.Equal(intBefore, Board);
    }

    [Fact]
    public void HoverOutlinesTheCellUnderThePointer()
    {
      StartWithBoard();
      var ptCell = new Point(1, 2);
      Point ptTL = formHex2048_Fundamentals.TileTL(ptCell);
      Point ptCenter = formHex2048_Fundamentals.TileCenter(ptCell);
      Mouse("PicGame_MouseMove", ptCenter);
      Assert.Equal(ptCell, Get("ptTileHighLight"));

      var lstOutline = new List<Color>();
      for (int i = 0; i < 2; i++)
      {
        Raise("TmrHighlight_Tick");
        // The pixel on the cell's left edge at mid-height lies on the outline, which alternates
        // from tick to tick.
        lstOutline.Add(((Bitmap)formHex2048_Fundamentals.picGame.Image).GetPixel(ptTL.X, ptCenter.Y));
      }
      Assert.Equal(Color.DarkGray.ToArgb(), lstOutline[0].ToArgb());
      Assert.Equal(Color.LightGray.ToArgb(), lstOutline[1].ToArgb());

      Mouse("PicGame_MouseMove", new Point(-5, 5));
      // A point off the board clears the hover, which is stored with X = -1.
      Assert.Equal(-1, ((Point)Get("ptTileHighLight")).X);
    }

    [Fact]
    public void ClickSelectsOnlyAFilledCell()
    {
      StartWithBoard(3, 4, 2);
      Click(new Point(0, 0));
      // Neither an empty cell nor an off-board click sets a selection.
      Mouse("PicGame_MouseClick", new Point(-5, 5));
      Assert.Equal(new Point(-1, -1), Get("ptTileSelected"));
      Assert.Equal("idle", Mode);

      Click(new Point(3, 4));
      Assert.Equal(new Point(3, 4), Get("ptTileSelected"));
    }

    [Fact]
    public void MoveFollowsAShortestFreePath()
    {
      // Walls at (1,0) and (1,1) bend the way from (0,0) to (2,0); (4,7) is walled in.
      StartWithBoard(0, 0, 1, 1, 0, 2, 1, 1, 3, 4, 6, 2, 3, 6, 3, 3, 7, 2);
      var intBefore = (int[,])Board.Clone();
      Click(new Point(0, 0));
      Click(new Point(4, 7));
      // (4,7) is enclosed by (4,6) and (3,7), so no move starts and the selection on (0,0) is
      // kept.
      Assert.Equal("idle", Mode);
      Assert.Equal(intBefore, Board);

      Click(new Point(2, 0));
      Assert.Equal("MovingTile", Mode);
      var lstPath = new List<Point>();
      while (((Timer)Get("tmrMoveSelectedTile")).Enabled)
      {
        Raise("TmrMoveSelectedTile_Tick");
        lstPath.Add((Point)Get("ptTileSelected"));
        // Each tick steps the selection one cell, and the moving 1 is on that cell at every step.
        Assert.Equal(1, Board[lstPath.Last().X, lstPath.Last().Y]);
      }
      // The expected path has six steps around the two walls, and it lists the cells after the
      // start.
      Assert.Equal(new[] { new Point(0, 1), new Point(0, 2), new Point(1, 2), new Point(2, 2), new Point(2, 1), new Point(2, 0) }, lstPath);
      Assert.Equal(0, Board[0, 0]);
      Assert.Equal(6, CountTiles());
    }

    [Fact]
    public void MoveWithoutGroupDropsNoMoreTilesThanEmptyCells()
    {
      // Neighbouring cells never hold equal values, and all are above a new tile's 1 to 3.
      var intBoard = new int[5, 8];
      for (int i = 0; i < 5; i++)
        for (int j = 0; j < 8; j++)
          intBoard[i, j] = 4 + (3 * i + j) % 7;
      StartWithBoard();
      // With 39 tiles and one gap, the move leaves (2,2) as the only empty cell.
      intBoard[2, 3] = 0;
      Set("intArray", intBoard);

      Click(new Point(2, 2));
      Click(new Point(2, 3));
      RunTimer("tmrMoveSelectedTile", "TmrMoveSelectedTile_Tick");
      Assert.Equal("AddingTiles", Mode);
      Assert.Single((List<classTile_New>)Get("lstTilesNew"));

      RunTimer("tmrAddingTiles", "TmrAddingTiles_Tick");
      Assert.Equal("idle", Mode);
      Assert.InRange(Board[2, 2], 1, 3);
      Assert.Equal(40, CountTiles());
    }

    [Fact]
    public void FourEqualTilesFlashThenMergeAndChain()
    {
      // Three 2s below (2,4) and three 4s beside it: moving a 2 there merges twice.
      StartWithBoard(4, 0, 2, 2, 5, 2, 2, 6, 2, 2, 7, 2, 1, 3, 4, 1, 4, 4, 0, 4, 4);
      Click(new Point(4, 0));
      Click(new Point(2, 4));
      RunTimer("tmrMoveSelectedTile", "TmrMoveSelectedTile_Tick");
      Assert.Equal("FlashLikeTiles", Mode);
      // The gathered group is the moved 2 plus the three 2s at (2,5), (2,6) and (2,7).
      Assert.Equal(4, ((List<Point>)Get("lstTilesGathered")).Count);

      for (int i = 0; i < 5; i++)
        Raise("TmrHighlight_Tick");
      // Five flashing ticks leave the group untouched, and the sixth merges it.
      Assert.Equal(2, Board[2, 5]);
      Raise("TmrHighlight_Tick");
      // Four 2s give a 4, which is the value plus 2.
      Assert.Equal(4, Board[2, 4]);
      Assert.Equal(0, Board[2, 5] + Board[2, 6] + Board[2, 7]);
      Assert.Equal("FlashLikeTiles", Mode);

      for (int i = 0; i < 6; i++)
        Raise("TmrHighlight_Tick");
      // The new 4 forms a second group with (1,3), (1,4) and (0,4), which merges into a 6.
      Assert.Equal(6, Board[2, 4]);
      Assert.Equal(1, CountTiles());
      Assert.Equal("idle", Mode);
      // A move that ends in merges drops no new tiles.
      Assert.False(((Timer)Get("tmrAddingTiles")).Enabled);
    }

    [Fact]
    public void MergePastElevenShowsTheFinalTileThenClearsIt()
    {
      StartWithBoard(2, 3, 10, 2, 5, 10, 2, 6, 10, 2, 7, 10, 0, 7, 1);
      Click(new Point(2, 3));
      Click(new Point(2, 4));
      RunTimer("tmrMoveSelectedTile", "TmrMoveSelectedTile_Tick");
      for (int i = 0; i < 6; i++)
        Raise("TmrHighlight_Tick");
      Assert.Equal("RemoveFinalTile", Mode);
      // Four 10s merge into 12.
      Assert.Equal(12, Board[2, 4]);

      // The ring is drawn on the final tile alone, whatever the pointer hovers.
      Point ptHover = formHex2048_Fundamentals.TileCenter(new Point(0, 0));
      Mouse("PicGame_MouseMove", ptHover);
      Raise("TmrHighlight_Tick");
      var bmp = (Bitmap)formHex2048_Fundamentals.picGame.Image;
      Point ptTL = formHex2048_Fundamentals.TileTL(new Point(2, 4));
      // Red on the left edge of (2,4) shows where the ring is.
      Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(ptTL.X, formHex2048_Fundamentals.TileCenter(new Point(2, 4)).Y).ToArgb());
      Assert.NotEqual(Color.Red.ToArgb(), bmp.GetPixel(formHex2048_Fundamentals.TileTL(new Point(0, 0)).X, ptHover.Y).ToArgb());

      for (int i = 0; i < 8; i++)
        Raise("TmrHighlight_Tick");
      Assert.Equal("RemoveFinalTile", Mode);
      // The final tile is cleared on the tenth tick in this mode, counting the tick that drew the
      // ring.
      Raise("TmrHighlight_Tick");
      Assert.Equal("idle", Mode);
      Assert.Equal(1, CountTiles());

      // The next move without a group drops tiles again.
      Click(new Point(0, 7));
      Click(new Point(0, 6));
      RunTimer("tmrMoveSelectedTile", "TmrMoveSelectedTile_Tick");
      Assert.Equal("AddingTiles", Mode);
    }

    [Fact]
    public void ResizeFitsTheTilesToTheBoardArea()
    {
      StartWithBoard();
      frm.ClientSize = new Size(1000, 380);
      // The form recomputes the tile size when ClientSize is set. A 1000×380 client gives width
      // 40, and a 300×1000 client gives width 60.
      Assert.Equal(40, ((Size)Get("szTile")).Width);
      frm.ClientSize = new Size(300, 1000);
      Assert.Equal(60, ((Size)Get("szTile")).Width);

      for (int i = 0; i < 5; i++)
        for (int j = 0; j < 8; j++)
          Assert.Equal(new Point(i, j), Call("Tile_FromPoint", formHex2048_Fundamentals.TileCenter(new Point(i, j))));
      // A point above the board can map to a negative index, here (1,-1), instead of (-1,-1).
      Assert.Equal(new Point(1, -1), Call("Tile_FromPoint", new Point(90, 20)));
    }
  }
}
