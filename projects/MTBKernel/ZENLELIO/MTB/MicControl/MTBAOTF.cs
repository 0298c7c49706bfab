using Log = log4net.ILog;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// Response callback for set commands to the AOTF with some information about the current settings of the channel after setting it
  /// </summary>
  /// <param name="Frequency">Frequency in MHz</param>
  /// <param name="OnOff">State of channel</param>
  /// <param name="Power">Transmission in %</param>
  public delegate void MTBAOTFResponseHandler(double Frequency, Api.MTBOnOff OnOff, double Power);
}
