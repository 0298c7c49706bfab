using System;
using System.IO.Ports;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{
  using BelbeNia;
  /// <summary>
  /// This class superposes all RAW commands. These commands
  /// are directed to the MTB middleware but are not parsed
  /// by \ref MTBConfigIO. The MTB middleware just takes these
  /// commands ad-hoc over to the serial interface.
  /// </summary>
  public class MTBConfigIORawLowLevel : MTBConfigIO
  {
    /// <summary>
    /// Initialization of the class instance.
    /// </summary>
    /// <param name="port">Serial port.</param>
    /// <param name="procID">MTB middleware processing ID.</param>
    public MTBConfigIORawLowLevel(IPort port, short procID)
      : base(port, procID)
    {
    }

    /// <summary>
    /// Send a raw command to the serial interface and read the response as it comes.
    /// </summary>
    /// <param name="cmd">
    ///     byte-Array.
    ///     Raw command to be sent to the serial interface.
    /// </param>
    /// <param name="answerLength">
    ///     int.
    ///     Expected response \ awaited answer length.
    /// </param>
    /// <returns>byte-Array. Rad answer from the serial interface.</returns>
    public byte[] SendRead(byte[] cmd, int answerLength)
    {
      object answerObj;
      // A false return from the middleware becomes an exception, so callers never get a failed
      // read as a return value. The trailing 0 is the same value SendReadToCharacterRaw uses by
      // default for lTimeout.
      if (!m_port.SendReadRawLowLevel(cmd, answerLength, out answerObj, 0))
        throw new Exception(String.Format(
          CultureInfo.InvariantCulture,
          MTBConfigResource.GetResString("Exception.IOReadError"), cmd.ToString(), 0));

      // The middleware hands back an object. The cast throws InvalidCastException if it is
      // anything other than a byte array, and a null answer is returned as null.
      return (byte[])answerObj;
    }

    /// <summary>
    /// Send a raw command to the serial interface and read the response until a specific character comes in.
    /// </summary>
    /// <param name="cmd">
    ///     byte-Array.
    ///     Raw command to be sent to the serial interface.
    /// </param>
    /// <param name="TerminationChar">
    ///     byte.
    ///     The awaited termination character after a response.
    /// </param>
    /// <returns>byte-Array. The response terminated with a specific character.</returns>
    public byte[] SendReadToCharacterRaw(byte[] cmd, byte TerminationChar, int lTimeout = 0)
    {
      object answerObj;
      // lTimeout is passed on unchanged. With the default 0 the call uses the same value as
      // SendRead.
      if (!m_port.SendReadToCharacterRaw(cmd, TerminationChar, out answerObj, lTimeout))
        throw new Exception(String.Format(
          CultureInfo.InvariantCulture,
          MTBConfigResource.GetResString("Exception.IOReadError"), cmd.ToString(), 0));
      // Same cast rule as SendRead: a non-byte-array answer throws, and null passes through.
      return (byte[])answerObj;
    }
  }
}
