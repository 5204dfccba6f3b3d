using System;

namespace Elsa.Lib
{
/**
 * Class representing one diff operation.
 */
public class Diff
{
  /**
   * One of: INSERT, DELETE or EQUAL.
   */
  public Operation operation;
  /**
   * The text associated with this diff operation.
   */
  public string text;
  public Diff(Operation operation, string text)
  {
    // Construct a diff with the specified operation and text.
    this.operation = operation;
    this.text = text;
  }
  /**
   * Display a human-readable version of this Diff.
   * @return text version.
   */
  public override string ToString() {
    // Newlines are shown as ¶ so a whole Diff stays on one line in logs and test output.
    string prettyText = this.text.Replace('\n', '¶');
    return "Diff(" + this.operation + ",\"" + prettyText + "\")";
  }

  /**
   * Is this Diff equivalent to another Diff?
   * @param obj Another Diff to compare against.
   * @return true or false.
   */
  public override bool Equals(object obj) {
    // If parameter is null return false.
    if (obj == null) {
      return false;
    }

    // If parameter cannot be cast to Diff return false.
    Diff p = obj as Diff;
    // The object cast forces a reference null check and bypasses any == overload.
    if ((object)p == null) {
      return false;
    }

    // Return true if the fields match.
    return p.operation == this.operation && p.text == this.text;
  }

  public bool Equals(Diff obj) {
    // If parameter is null return false.
    if (obj == null) {
      return false;
    }

    // Return true if the fields match.
    return obj.operation == this.operation && obj.text == this.text;
  }

  /// <summary>
  /// Hashes the same two fields that Equals compares, so equal Diffs hash alike.
  /// </summary>
  public override int GetHashCode() {
      return text.GetHashCode() ^ operation.GetHashCode();
  }
}
}
