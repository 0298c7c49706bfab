using System;
using System.Linq;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// Provides utility functionality for MTB LSM.
  /// </summary>
  public static class MtbLsmTool
  {
    /// <summary>
    /// Gets the suffix of ID.
    /// </summary>
    /// <param name="mtbId">Specifies the MTBRT component ID.</param>
    /// <returns>Returns the MTBRT component ID suffix.</returns>
    /// <remarks><para><b>Revision History</b></para><para>
    ///   3.2 - Method implemented.
    /// </para></remarks>
    public static string GetMtbIdSuffix(string mtbId)
    {
      string suf = string.Empty;
      // The suffix starts at the first underscore and keeps it, so "Laser_1001" gives "_1001"; an
      // ID without an underscore gives an empty string, and a null ID throws.
      if (mtbId.Contains('_'))
      {
        suf = mtbId.Substring(mtbId.IndexOf('_'));
      }
      return suf;
    }

    /// <summary>
    /// Appends the given suffix to the given ID.
    /// </summary>
    /// <param name="mtbId">Specifies the MTBRT component ID.</param>
    /// <param name="suffix">Specifies the ID suffix.</param>
    /// <returns>Returns the new component ID.</returns>
    /// <remarks><para><b>Revision History</b></para><para>
    ///   3.2 - Method implemented.
    /// </para></remarks>
    /// <exception cref="ArgumentException">Can be thrown if ID is a null or empty
    /// string or the suffix is not valid (must be null, empty
    /// or "_1xxx").</exception>
    public static string AppendMtbIdSuffix(string mtbId, string suffix)
    {
      // A one-character suffix is rejected because it could only be a bare underscore or a single
      // character; a null or empty suffix passes and leaves the ID unchanged.
      if (string.IsNullOrWhiteSpace(mtbId) || (suffix != null && suffix.Length == 1))
      {
        throw new ArgumentException();
      }
      string sufOld = GetMtbIdSuffix(mtbId);
      // Appending the suffix the ID already carries returns the ID as is, so calling this twice
      // with the same suffix does not double it.
      if (sufOld == suffix)
      {
        return mtbId;
      }
      if (!string.IsNullOrWhiteSpace(sufOld))
      {
        throw new ArgumentException("id already has different suffix");
      }
      return mtbId + suffix;
    }

  }
}
