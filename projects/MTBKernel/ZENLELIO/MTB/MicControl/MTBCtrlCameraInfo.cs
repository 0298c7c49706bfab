/*
 * Holds a camera's identifier, display name and trigger setting read from configuration XML, and
 * exposes them read-only. InitFromXML lets the base class read its part, then parses three
 * optional child elements. When reloading against an existing instance, it copies any changed
 * values into that instance and raises that instance's change event for each subscriber. A
 * subscriber whose dispatch throws is dropped.
 */
namespace ZENLELIO.MTB.MicControl
{
   using System;
   using System.Xml;
   using log4net;
   using System.Reflection;
   using ZENLELIO.MTB.Api;

   # region MTBCtrlCameraInfo (IMTBCameraInfo)

   internal class MTBCtrlCameraInfo : MTBCtrlComponent, IMTBCameraInfo
   {
      private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

      /// <summary>
      /// Exception code attached when parsing the camera elements fails.
      /// </summary>
      private const int ErrConfigFile = unchecked((int)0x80041003);

      private string m_CameraID;
      private string m_Name;
      private string m_TriggerSetting;

      public MTBCtrlCameraInfo(MTBCtrlDevice device)
         : base(device)
      {
      }

      # region IMTBCameraInfo member functions

      #region Events

      /// <summary>
      /// Raised only from OnMTBCameraInfoChanged, which InitFromXML calls on the compared instance
      /// when a value differs.
      /// </summary>
      public event MTBCameraInfoChangedHandler MTBCameraInfoChangedEvent;

      #endregion

      #endregion

      #region new MTBCtrlCameraInfo member functions

      protected void OnMTBCameraInfoChanged()
      {
         if (this.MTBCameraInfoChangedEvent != null)
         {
            // GetInvocationList returns a snapshot, so removing a failing delegate inside the loop
            // does not disturb the iteration; the failure is then traced against the remaining
            // subscribers.
            foreach (MTBCameraInfoChangedHandler eventDelegate in this.MTBCameraInfoChangedEvent.GetInvocationList())
            {
               try
               {
                  AsyncHelper.FireAndForget(m_UniqueName, eventDelegate);
               }
               catch (Exception ex)
               {
                  this.MTBCameraInfoChangedEvent -= eventDelegate;
                  AsyncHelper.TraceEventException(ex, this.MTBCameraInfoChangedEvent);
               }
            }
         }
      }

      #endregion

      public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
      {
         // A null node leaves every field untouched, including those the base class would read.
         if (node == null) return;
         if (log.IsDebugEnabled)
            log.Debug("InitFromXML");
         base.InitFromXML(node, toCompare);
         try
         {
            XmlNode child = node["CameraId"];
            // A missing element keeps the field's previous value, which is null on a new instance.
            if (child != null)
               m_CameraID = child.InnerXml;
            child = node["DisplayName"];
            if (child != null)
               m_Name = child.InnerXml;
            child = node["Trigger"];
            if (child != null)
               m_TriggerSetting = child.InnerXml;
         }
         catch (Exception ex)
         {
            // Any parse failure is wrapped in an MTBException carrying ErrConfigFile and a label
            // built from Name, with the original exception kept as inner.
            throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), (MTBExceptionCode)ErrConfigFile, ex, new object[] { "CameraInfo \"" + Name + "\"" });
         }
         // Skipped when there is nothing to compare or the base class already flagged the
         // configuration as changed; the cast requires toCompare to be a camera info.
         if (toCompare != null && !this.ConfigurationHasChanged)
         {
            MTBCtrlCameraInfo st_toCheck = (MTBCtrlCameraInfo)toCompare;
            if (m_CameraID != st_toCheck.m_CameraID ||
               m_Name != st_toCheck.m_Name ||
               m_TriggerSetting != st_toCheck.m_TriggerSetting)
            {
               // The new values go into the compared instance and its event is raised, so its
               // subscribers see the new settings; this instance's own subscribers are not
               // notified.
               st_toCheck.m_CameraID = m_CameraID;
               st_toCheck.m_Name = m_Name;
               st_toCheck.m_TriggerSetting = m_TriggerSetting;
               st_toCheck.OnMTBCameraInfoChanged();
            }
         }
      }

      #region Properties

      public string CameraID
      {
         get
         {
            return m_CameraID;
         }
      }

      public string CameraName
      {
         get
         {
            return m_Name;
         }
      }

      public string TriggerSetting
      {
         get
         {
            return m_TriggerSetting;
         }
      }

      #endregion
   }

   #endregion
}
