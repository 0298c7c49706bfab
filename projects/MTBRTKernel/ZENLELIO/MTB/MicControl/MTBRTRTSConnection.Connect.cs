/*
 * Creates and releases the RT-Wrapper object and subscribes to its init state changes. Any
 * exception during creation is logged and leaves m_RTWrapper null. The nested RtServer shares one
 * low-level protocol server among client IDs kept in a list under that list's lock. The server is
 * created for the first client and unhooked and stopped when the last one leaves.
 */
using System;
using System.Collections.Generic;

using Interop.RTWrapperLib;
using Interop.RTServerLib;


namespace ZENLELIO.MTB.MicControl
{
  public partial class MTBRTRTSConnection
  {
    private Boolean ConnectToRtWrapper()
    {
      try
      {
        m_RTWrapper = new RealtimeControllerWrapper();
        m_RTWrapper.OnRealtimeInitStateChanged += RTWrapper_OnRealtimeInitStateChanged;
        return true;
      }
      catch (Exception ex)
      {
        log.Error("ConnectToRtWrapper(): creating the RT-Wrapper caused exception: '" + ex.Message + "'!");
        m_RTWrapper = null;
        return false;
      }
    }

    private void DisconnectFromRtWrapper()
    {
      if (null == m_RTWrapper)
        return;

      m_RTWrapper.OnRealtimeInitStateChanged -= RTWrapper_OnRealtimeInitStateChanged;
      m_RTWrapper = null;
    }

    private partial class RtServer
    {
      public Boolean Connect(String clientId, Int64 neededRTServerInitFlags)
      {
        lock (clients)
        {
          if (null == rtServer)
          {
            rtServer = new ZiLowLevelProtocolServer();
            rtServer.CheckClientCount += OnCheckClientCount;
          }
          // A repeated client ID is stored once, so a single Disconnect removes it.
          if (!clients.Contains(clientId))
            clients.Add(clientId);
          return true;
        }
      }

      public Boolean Disconnect(String clientId)
      {
        lock (clients)
        {
          clients.Remove(clientId);
          // Removing an unknown ID changes nothing. The server is only dropped and stopped once no
          // client ID is left.
          if (0 == clients.Count && null != rtServer)
          {
            rtServer.CheckClientCount -= OnCheckClientCount;
            rtServer = null;
            StopRtServer();
          }
          return true;
        }
      }
    }
  }
}
