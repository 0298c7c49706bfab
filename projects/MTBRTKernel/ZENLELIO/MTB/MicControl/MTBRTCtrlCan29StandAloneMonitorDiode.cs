using System;
using System.Reflection;
using BelbeNia;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// Class <c>MTBRTCtrlCan29StandAloneMonitorDiode</c> for laser monitor diode.
  /// </summary>
  public class MTBRTCtrlCan29StandAloneMonitorDiode : MTBRTCtrlCan29StandAloneADC, IMTBRTLaserMonitorDiode
  {
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Constructor of the class.
    /// </summary>
    /// <param name="device">The micro-controller device. This is the hardware controller.</param>
    /// <returns></returns>
    public MTBRTCtrlCan29StandAloneMonitorDiode(MTBCtrlDevice device) : base(device) 
    {
      // The gain limits are 1 and 4, both inclusive. They are exposed through MinimumTransimpedanz
      // and MaximumTransimpedanz.
      m_MinTranzimpedanz = 1;
      m_MaxTranzimpedanz = 4;
      LockObject = new object();
      m_IsMonitoring = false;
    }

    private int m_MaxTranzimpedanz;
    private int m_MinTranzimpedanz;
    private object LockObject;
    private System.Threading.Thread m_MonitorThread;
    private bool m_IsMonitoring;

    #region IDisposable Implementation

    /// <summary>
    /// Dispose managed and unmanaged MTBCtrl resources.
    /// </summary>
    /// <param name="disposing">Dispose managed and unmanaged resources from base class.</param>
    protected override void Dispose(bool disposing)
    {
      // Stops the polling thread before the base releases its resources.
      if (m_IsMonitoring)
        StopMonitoring(null);
      base.Dispose(disposing);
    }

    #endregion

    #region IMTBRTLaserMonitorDiode Members

    /// <summary>
    /// Set the transimpedanz factor of the laser monitor diode
    /// </summary>
    public virtual int Transimpedanz
    {
      set
      {
        // Both the setter and the getter require Write or Move access.
        if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
          throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
        // A value outside the limits is ignored without an exception and without an event.
        if (value <= this.m_MaxTranzimpedanz && value >= this.m_MinTranzimpedanz)
        {
          // set mode
          if (!SetTransimpedanz(value, MTBCmdSetModes.Synchronous, -1))
          {
            log.Error("Error in MTBRTCtrlCan29StandalonMonitorDiode.SetTransimpedanz. MTBId: " + this.m_ID);
          }
          // Listeners are notified even when the hardware write failed; that failure is only
          // logged.
          if (OnTransimpedanzChangedEvent != null)
            OnTransimpedanzChangedEvent(value);
        }
      }
      get
      {
        if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
          throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
        
        return ReadTransimpedanz();
      }
    }
    /// <summary>
    /// Event if the factor changed
    /// </summary>
    public event MTBRTMonitorDiodeTransimpedanzChangedHandler OnTransimpedanzChangedEvent;
    /// <summary>
    /// Maximum transimpedanz of the laser monitor diode
    /// </summary>
    public virtual int MaximumTransimpedanz
    {
      get
      {
        return m_MaxTranzimpedanz;
      }
    }

    /// <summary>
    /// Minimum transimpedanz of the laser monitor diode
    /// </summary>
    public virtual int MinimumTransimpedanz
    {
      get
      {
        return m_MinTranzimpedanz;
      }
    }
    #endregion

    #region Implementation of IMTBCtrlGeneral

    /// <summary>
    /// Start monitoring the monitor diode
    /// </summary>
    /// <param name="clientID"></param>
    /// <returns></returns>
    public override bool StartMonitoring(string clientID)
    {
      // Without Write or Move access, monitoring is refused.
      if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
        return false;
      lock (LockObject)
      {
        // Repeated starts return true without creating a second thread, so at most one poller
        // runs.
        if (m_IsMonitoring)
          return true;
        m_MonitorThread = new System.Threading.Thread(doMonitoring);
        m_MonitorThread.Start();
        m_IsMonitoring = true;
      }
      return true;
    }

    /// <summary>
    /// Stop monitoring the monitor diode
    /// </summary>
    /// <param name="clientID"></param>
    /// <returns></returns>
    public override bool StopMonitoring(string clientID)
    {
      if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
        return false;
      lock (LockObject)
      {
        if (!m_IsMonitoring)
          return true;
        // Only the flag is cleared under the lock. Join happens outside it, because the polling
        // loop takes the same lock on every pass.
        m_IsMonitoring = false;
      }
      // Waits at most m_SyncTimeout; the thread can outlive this call by up to one read plus the
      // 500 ms sleep.
      m_MonitorThread.Join(m_SyncTimeout);
      return true;
    }

    private void doMonitoring()
    {
      
      while (true)
      {
        lock (LockObject)
        {
          // The flag is checked once per pass, so the loop ends within one poll interval after
          // StopMonitoring.
          if (!m_IsMonitoring)
            break;
        }
        int tempI = ReadAdc();
        if (tempI != this.m_Position)
        {
          // The event is raised before m_Position is updated, so handlers still see the previous
          // value there.
          OnPositionChanged(tempI);
          this.m_Position = tempI;
        }
        // Polls the ADC about twice per second.
        System.Threading.Thread.Sleep(500);
      }
    }
    #endregion
  }
}
