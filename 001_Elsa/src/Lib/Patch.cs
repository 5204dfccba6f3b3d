using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace Elsa.Lib
{
/**
 * Class representing one patch operation.
 */
public class Patch
{
  public List<Diff> diffs = new List<Diff>();
  public int start1;
  public int start2;
  public int length1;
  public int length2;
  /**
   * Emulate GNU diff's format.
   * Header: @@ -382,8 +481,9 @@
   * Indicies are printed as 1-based, not 0-based.
   * @return The GNU diff string.
   */
  public override string ToString() {
    // Coordinates are 1-based: start 381 with length 8 prints "382,8", and length 1 prints "382".
    // An empty range prints the 0-based start, "381,0".
    string coords1, coords2;
    if (this.length1 == 0) {
      coords1 = this.start1 + ",0";
    } else if (length1 == 1) {
      coords1 = Convert.ToString(start1 + 1);
    } else {
      coords1 = (start1 + 1) + "," + length1;
    }
    if (this.length2 == 0) {
      coords2 = this.start2 + ",0";
    } else if (length2 == 1) {
      coords2 = Convert.ToString(start2 + 1);
    } else {
      coords2 = (start2 + 1) + "," + length2;
    }
    StringBuilder text = new StringBuilder();
    text.Append("@@ -").Append(coords1).Append(" +").Append(coords2).Append(" @@\n");
    // Escape the body of the patch with %xx notation.
    foreach (Diff aDiff in this.diffs) {
      switch (aDiff.operation) {
      case Operation.INSERT:
        text.Append('+');
        break;
      case Operation.DELETE:
        text.Append('-');
        break;
      case Operation.EQUAL:
        text.Append(' ');
        break;
      }
      // Encoding keeps newlines inside a diff's text from breaking the one-line-per-diff body.
      text.Append(diff_match_patch.encodeURI(aDiff.text)).Append("\n");
    }
    return text.ToString();
  }
}
}
