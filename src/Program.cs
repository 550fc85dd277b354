using System;
using System.Windows.Forms;

namespace Hex_2048_fundamentals
{
  static class Program
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main()
    {
      // Visual styles must be enabled before any window is created.
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      Application.Run(new formHex2048_Fundamentals());
    }
  }
}
