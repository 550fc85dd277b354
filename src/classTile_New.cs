/*
 * Holds one incoming tile: its target cell, a random value from 1 to 3, and a pixel position that
 * starts at the right edge, halfway down the picture box, and steps toward the cell center.
 */
namespace Hex_2048_fundamentals
{
  public class classTile_New
  {
    public System.Drawing.Point ptGraphics = new System.Drawing.Point();
    static public int intNumSteps = 10;
    public System.Drawing.Point pt = new System.Drawing.Point();
    public int Value = 0;

    System.Drawing.Point ptMove = new System.Drawing.Point();


    public classTile_New(System.Drawing.Point pt)
    {
      this.pt = pt;
      ptGraphics = new System.Drawing.Point(formHex2048_Fundamentals.picGame.Width, formHex2048_Fundamentals.picGame.Height / 2);
      var ptCenter = formHex2048_Fundamentals.TileCenter(pt);
      Value = formHex2048_Fundamentals.RND_GetInt(3) + 1;

      // Each step is one tenth of the offset to the cell center, truncated toward zero by integer
      // division.
      ptMove.X = (ptCenter.X - ptGraphics.X) / intNumSteps;
      ptMove.Y = (ptCenter.Y - ptGraphics.Y) / intNumSteps;
    }

    public void Move()
    {
      ptGraphics.X += ptMove.X;
      ptGraphics.Y += ptMove.Y;
    }
  }
}
