using System;
using System.Globalization;


namespace ZENLELIO.MTB.Config
{
  using BelbeNia;
  /// <summary>
  /// <para>
  /// This class superposes the communication with the serial interface
  /// - via the MTB middleware - on the "MAC device level". The commands
  /// within the class assume the connected hardware component is a MAC device.
  /// </para>
  /// </summary>
  public class MTBConfigIOMAC_High : MTBConfigIO
  {
    /// <summary>
    /// Initialization of the class instance.
    /// </summary>
    /// <param name="port">Serial port.</param>
    /// <param name="procID">MTB middleware processing ID.</param>
    public MTBConfigIOMAC_High(IPort port, short procID)
      : base(port, procID)
    {
    }

    /// <summary>
    /// This sends the defined command over the serial interface connected to the
    /// MTB middleware.
    /// </summary>
    /// <param name="cmd">
    ///     String
    ///     This command is send by the MTB middleware as is to the serial interface. MTB
    ///     doesn't add any additional characters as " + CR + LF.
    /// </param>
    /// <returns>
    ///     String. Reaction of the serial interface (ISC controller).
    ///     If that is null we report a error to the MTB and that can lead to a crash of the MTB!
    /// </returns>
    public string ReadString(string cmd)
    {
      string dataFromComPort;
      // The command is sent as is, so the caller must append any CR or LF the controller expects.
      // A false return is turned into an exception carrying the command text.
      if (!m_port.SendReadMacHighLevel(cmd, out dataFromComPort, 0))
        throw new System.Exception(String.Format(
          CultureInfo.InvariantCulture,
          MTBConfigResource.GetResString("Exception.IOReadError"), cmd, 0));
      // Only reached on success. The string may still be null if the middleware reports success
      // without data, so callers should check before use.
      return dataFromComPort;
    }
  }
}
