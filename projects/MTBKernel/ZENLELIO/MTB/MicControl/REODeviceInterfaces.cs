/*
 * Declares the monitoring registration calls that REO devices offer per command number and
 * monitoring byte, and a manager interface whose events report filter or objective data per index
 * once reading is started.
 */
using System;
using System.Xml;


using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  // Anmelde- und Leseroutinen für bidirektionale REO-Devices

  public interface IDeviceREO
  {
    bool StartMonitoring(Int16 cmdNr, byte monitoringByte);
    bool StopMonitoring(Int16 cmdNr, byte monitoringByte);
    /// <summary>
    /// The component passes its UseMultipleClientMonitoring flag here; with Motorization None it
    /// returns true without calling this.
    /// </summary>
    bool ReadMonitoringIsOn(Int16 cmdNr, byte monitoringByte, bool useMultipleClientMonitoring);
  }

  // Schnittstelle zum MicroscopeManager

  public delegate void REOFilterDataChangedDelegate(int filterIx, XmlNode filterData);

  public delegate void REOObjectiveDataChangedDelegate(int objectiveIx, XmlNode objectiveData);

  public interface IMicroscopeManagerREO
  {
    event REOFilterDataChangedDelegate REOFilterDataChangedEvent;
    event REOObjectiveDataChangedDelegate REOObjectiveDataChangedEvent;
    
    bool StartReadFilters(int numOfFilters);
    bool StartReadObjectives(int numOfObjectives);
  }
}
