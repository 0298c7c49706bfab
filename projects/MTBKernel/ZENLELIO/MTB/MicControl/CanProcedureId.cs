namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// Parameter blocks of the CAN11 stand (ReadParam/WriteParam). The value is not known from
  /// the code; the simulated stand keeps whatever block it is given.
  /// </summary>
  public enum CanProcedureId
  {
    TRANSMITTED_LIGHT_COMPONENT_ID = 3
  }
}
