using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
   /// <summary>Objective changer</summary>
   public class MTBCtrlObjectiveChangerPollux : MTBCtrlCan29StandAloneChanger, IMTBObjectiveChanger
   {
      private bool m_HasOilStop;
      /// <summary>
      /// true if OilStop is activated
      /// </summary>
      protected bool m_OilStopActive;
      protected Dictionary<int, MTBCan29Descriptor> m_DescriptorEntries;
      private MTBCtrlMicroscopeManagerPollux m_MicroscopeManager;
      private MTBCtrlFocusPollux m_Focus;
      private MTBCtrlStageAxisPollux m_XAxis;
      private MTBCtrlStageAxisPollux m_YAxis;
      private MTBCtrlSlideScannerPollux m_Scanner;
      private int m_LastPosition;
      private int m_SetPositionThreadID;
      private int m_FocusPosToRestore;
      private bool m_StageWasOnScanPosition;

      /// <summary>The constructor of the objective changer class.</summary>
      /// <param name="device">The device that is needed to create the bzs messages to access the objective changer.</param>
      public MTBCtrlObjectiveChangerPollux(MTBCtrlDevice device)
         : base(device)
      {
         // The monitoring value is converted from another enum type through its numeric value.
         m_BaseCan29StandAloneComponent.MultipleClientMonitoring = (MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType)(MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2);
         m_HasOilStop = false;
         m_OilStopActive = false;
         m_DescriptorEntries = new Dictionary<int, MTBCan29Descriptor>();
         // One pool thread is reserved per instance and reused for every asynchronous position
         // command.
         m_SetPositionThreadID = MTBThreadPool.RequestThread(new System.Threading.WaitCallback(SetPositionCmdAsync));
      }

      /// <summary>
      /// Called if OilStop occurred.
      /// </summary>
      /// <param name="state">true if OilStop occurred, otherwise false</param>
      public void OnOilStopChanged(bool state)
      {
         // Nothing is fired when the reported state equals the stored one.
         if (state == m_OilStopActive)
            return;
         m_OilStopActive = state;

         if (MTBOilStopChangedEvent != null)
         {
            // Each handler is dispatched separately, so one failing dispatch does not stop the
            // rest. The invocation list is a copy, so removing a handler inside the loop is
            // allowed.
            foreach (MTBObjectiveChangerOilStopChangedHandler del in MTBOilStopChangedEvent.GetInvocationList())
            {
               try
               {
                  AsyncHelper.FireAndForget(m_UniqueName, del, state);
               }
               catch (Exception ex)
               {
                  // A handler whose dispatch throws is removed from the event so it is not called
                  // again.
                  MTBOilStopChangedEvent -= del;
                  AsyncHelper.TraceEventException(ex, MTBOilStopChangedEvent);
               }
            }
         }
      }

      /// <summary>
      /// Called if a descriptor belonging to an objective at a certain position is received.
      /// </summary>
      /// <param name="msgBytes">The byte message containing type of the objective, its numerical aperture and magnification etc.</param>
      protected void DescriptorChanged(byte[] msgBytes)
      {
         // Descriptor index bytes hold the position in the high nibble, offset by one, and the
         // descriptor number in the low part. For example, index 39 gives 39/16 - 1 = position 1,
         // and 39 - 16 = 23, the name descriptor. This holds because the per-position numbers run
         // from 16 to 29.
         short position = (short)((msgBytes[2] / 16) - 1);
         // The key is the raw index byte, so one dictionary holds the entries of all positions.
         // Only the name descriptor (23) triggers a rebuild, and it uses whatever entries have
         // arrived by then.
         m_DescriptorEntries[msgBytes[2]] = new MTBCan29Descriptor(msgBytes);

         if (msgBytes[2] - (position * 16) == 23)
         {
            // name
            string id = MTBTool.ConvertCan29String(msgBytes, 4);
            CreateObjectiveType(id, m_DescriptorEntries, position);
         }
      }

      /// <summary>
      /// Creates the objective type of the objective changer (e.g. standard, water, oil, etc.).
      /// </summary>
      /// <param name="id">Objective name. It contains -besides the name-, magnification, numerical aperture, phase, etc., of the objective.</param>
      /// <param name="descriptorEntries">List of transformed CAN29 descriptors. Descriptors are standard sequences of message characters and definitions.</param>
      /// <param name="position">The position of the objective.</param>
      /// <returns>true if the objective is created, otherwise false.</returns>
      protected bool CreateObjectiveType(string id, Dictionary<int, MTBCan29Descriptor> descriptorEntries, short position)
      {
         XmlNode node = null;
         // A null id skips the component file, and the element is built from the descriptors
         // alone.
         if (id != null)
         {
            // Both placeholder names are treated alike and looked up with an empty id.
            if (id == "Objective.000000-0000-000" || id == "Objective.none")
               id = string.Empty;
            node = Device.Root.Configuration.ReadXMLComponentsNode("MTBComponents_Objectives.xml", "Objective", id);
         }

         MTBCtrlChangerElement objective = null;
         if (node != null)
         {
            objective = CreateElementFromXML(position, node);
            //create Can29Objective instead of CtrlObjective
            if (objective is MTBCtrlObjective)
            {
               // An objective from the component file is wrapped as a CAN29 objective, and the
               // hardware descriptors then override its stored values. Other element types from
               // the file are used as they are.
               MTBCtrlObjectiveCan29Stands objectiveTemp = new MTBCtrlObjectiveCan29Stands(this, position, (MTBCtrlObjective)objective);
               // Update the object with real descriptors                
               objectiveTemp.Update(descriptorEntries);
               objective = objectiveTemp;
            }
         }
         else if (descriptorEntries != null)
            objective = new MTBCtrlObjectiveCan29Stands(this, position, descriptorEntries);

         if (objective != null)
         {
            // Events are enabled, so listeners learn of the new element. If it sits at the current
            // position, magnification is recomputed.
            OnElementChanged(objective, true);
            return true;
         }
         else
            return false;
      }
 
      /// <summary>
      /// Called asynchronously if a position must be set.
      /// </summary>
      /// <param name="param">Parameter array containing the new position, the setposition mode and timeout param.</param>
      /// <remarks>Unfortunately the base.SetPositionCmd method has no return value.</remarks>
      private void SetPositionCmdAsync(object param)
      {
         // These are unboxing casts, so the array must hold exactly an int, an MTBCmdSetModes and
         // an int.
         int nNewPosition = (int)((object[])param)[0];
         MTBCmdSetModes mode = (MTBCmdSetModes)((object[])param)[1];
         int timeout = (int)((object[])param)[2];
         base.SetPositionCmd((int)nNewPosition, mode, (int)timeout);
      }

      /// <summary>
      /// Analyzes received bzs message.
      /// </summary>
      /// <param name="msgType">message type</param>
      /// <param name="destAddr">destination address</param>
      /// <param name="sourceAddr">source address</param>
      /// <param name="cmdClass">command class</param>
      /// <param name="cmdNr">command number</param>
      /// <param name="cmdSubNr">command sub number</param>
      /// <param name="PID">process id of the message</param>
      /// <param name="message">message</param>
      protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
      {
         byte[] bytesMsg = null;

         // The base handler always sees the message first. The filtering below only decides what
         // this class adds.
         base.AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
         // A message without a payload arrives as DBNull.Value and is ignored.
         if (message != DBNull.Value)
            bytesMsg = (byte[])message;
         if (bytesMsg == null || bytesMsg.Length == 0)
            return;

         // Only Get_Message replies from address 25 with command number 21, class 7 and sub number
         // 4 are examined.
         if (msgType != CZCom_MessageType.CZCom_MessageType_CAN29 || sourceAddr != 25 || cmdNr != 21)
            return;

         if (cmdClass == 7)
         {
            if (cmdSubNr == 4)
            {
               // The first short of the payload is the descriptor set, and 0x1410 is the set used
               // for objectives.
               object[] data = MTBTool.ConvertCan29Data(bytesMsg, new Type[] { typeof(short), typeof(byte) });
               short objType = (short)data[0];
               switch (objType)
               {
                  case unchecked((short)0x1410):
                     DescriptorChanged(bytesMsg);
                     break;
               }
            }
         }
      }
      #region MTBCtrlComponent Members
      /// <summary>inits the component from XML node</summary>
      /// <param name="node">MTBConfigFile XmlNode</param>
      /// <param name="toCompare">if toCompare is set, we can check if relevant config parameters have been changed</param>
      /// <remarks>
      /// This method is called in the <see cref="MTBRootCtrlComponent"/> InitConfiguration method. After that,
      /// these components are inited: CAN29Devices; First Init(); then InitFromHardware();
      /// then the others components:
      /// First Init(), then InitFromHardware()
      /// </remarks>
      /// <seealso cref="MTBRootCtrlComponent.InitConfiguration"/>
      public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
      {
         if (log.IsDebugEnabled)
            log.Debug("InitFromXML");

         base.InitFromXML(node, toCompare);
         try
         {
            // HasOilStop is optional; without it, the value stays false. A value that bool.Parse
            // rejects is reported as a configuration error.
            XmlNode n = node["HasOilStop"];
            if (n != null)
            {
               String sVal = n.InnerXml;
               m_HasOilStop = bool.Parse(sVal);
            }
         }
         catch (Exception e)
         {
            throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ControlWareMissMatch, e, new object[] { "ObjectiveChangerPollux \"" + Name + "\"" });
         }

         // This only compares when no change has been detected yet. toCompare must be of this same
         // class, or the cast throws.
         if (toCompare != null && !ConfigurationHasChanged)
         {
            MTBCtrlObjectiveChangerPollux tc = (MTBCtrlObjectiveChangerPollux)toCompare;
            if (m_HasOilStop != tc.m_HasOilStop)
               ConfigurationHasChanged = true;
         }
      }
      #endregion
      #region MTBCtrlChanger Members
      /// <summary>
      /// inits the component
      /// </summary>
      /// <remarks>
      /// This method is called in the <see cref="MTBRootCtrlComponent"/> InitComponents method. After that,
      /// these components are inited: CAN29Devices; First Init(); then InitFromHardware();
      /// then the others components: First Init(), then InitFromHardware()
      /// </remarks>
      /// <seealso cref="MTBRootCtrlComponent.InitComponents"/>
      public override void Init()
      {
         base.Init();
         // These casts require the named components to be the Pollux types, or Init throws. Init
         // must run before any position change, because the position handlers use these fields.
         m_MicroscopeManager = (MTBCtrlMicroscopeManagerPollux)Device.Root.GetComponentFullConfig("MTBMicroscopeManager");
         m_Focus = (MTBCtrlFocusPollux)Device.Root.GetComponentFullConfig("MTBFocus");
         m_XAxis = (MTBCtrlStageAxisPollux)((MTBCtrlStagePollux)Device.Root.GetComponentFullConfig("MTBStage")).XAxis;
         m_YAxis = (MTBCtrlStageAxisPollux)((MTBCtrlStagePollux)Device.Root.GetComponentFullConfig("MTBStage")).YAxis;
         m_Scanner = (MTBCtrlSlideScannerPollux)Device.Root.GetComponentFullConfig("MTBSlideScanner");
      }

      // Preload all descriptors of objectives
      /// <summary>
      /// Does intialisation using the hardware
      /// </summary>
      /// <returns>true if the hardware initialisation succeeded, otherwise false</returns>
      /// <exception cref="MTBException">if any error is occurred</exception>
      public override bool InitFromHardware()
      {
         if (!base.InitFromHardware())
            return false;

         try
         {
            // In simulation no descriptors are read and no elements are built here.
            if (!m_Device.Simulated)
            {
               // Positions are handled in order. A failed read at any position throws and stops
               // the loop, so later positions are not built.
               for (short i = 0; i < m_MaxPosition; i++)
               {
                  // Descriptor 23 -> name
                  int curr_descr = 23 + (i * 16);
                  // The name descriptor is read first because its id picks the component file
                  // entry.
                  byte[] tempValsBytes = (byte[])((MTBCtrlCan29Device)m_MicroscopeManager.Device).ReadDescriptor(true, (short)((ushort)0x1410), (byte)((byte)curr_descr), null);
                  m_DescriptorEntries[curr_descr] = new MTBCan29Descriptor(tempValsBytes);

                  // Try to get the name of the objective at i. This is needed to determine what type of
                  // objective we have to load from file. Loading it from hardware would be an extremly effort
                  // as the objective consists of many elements (housing, lens system, ...), we dono't know the
                  // exact type of the objective and so we have a very bad error handling. So currently this is only
                  // implemented for the standard type.
                  string id = MTBTool.ConvertCan29String(tempValsBytes, 4);

                  // now load the values
                  curr_descr = 20 + (i * 16);
                  // Descriptors 20 and 21 are always read. Both paths of CreateObjectiveType use
                  // them: the stored objective is updated with them, or the objective is built
                  // from them.
                  tempValsBytes = (byte[])((MTBCtrlCan29Device)m_MicroscopeManager.Device).ReadDescriptor(true, (short)((ushort)0x1410), (byte)((byte)curr_descr), null);
                  m_DescriptorEntries[curr_descr] = new MTBCan29Descriptor(tempValsBytes);

                  curr_descr = 21 + (i * 16);
                  tempValsBytes = (byte[])((MTBCtrlCan29Device)m_MicroscopeManager.Device).ReadDescriptor(true, (short)((ushort)0x1410), (byte)((byte)curr_descr), null);
                  m_DescriptorEntries[curr_descr] = new MTBCan29Descriptor(tempValsBytes);

                  // Create an objective from the component file. If this fails, read the remaining
                  // descriptors and create the objective from the hardware values. This is an error
                  // situation but we cannot do more at the moment.
                  if (!CreateObjectiveType(id, m_DescriptorEntries, i))
                  {
                     // load the static values
                     for (int j = 16; j <= 29; j++)
                     {
                        if (j != 20 && j != 21 && j != 23)
                        {
                           curr_descr = i * 16 + j;
                           tempValsBytes = (byte[])((MTBCtrlCan29Device)m_MicroscopeManager.Device).ReadDescriptor(true, (short)((ushort)0x1410), (byte)((byte)curr_descr), null);
                           m_DescriptorEntries[curr_descr] = new MTBCan29Descriptor(tempValsBytes);
                        }
                     }
                     // A null id skips the component file and forces the objective to be built
                     // from hardware descriptors.
                     if (!CreateObjectiveType(null, m_DescriptorEntries, i) && log.IsErrorEnabled)
                        log.Error("Error: Not possible to create objective at position " + i);
                  }
               }
            }
         }
         catch (Exception x)
         {
            // Any read or build failure is rethrown as a hardware init error with the original
            // exception as the cause.
            throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), MTBExceptionCode.FinishInitError, x);
         }
         return true;
      }

      /// <summary>
      /// This always returns true, including for asynchronous moves that have not run yet, because
      /// the base command gives no result.
      /// </summary>
      protected override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
      {
         // The element order must match the unpacking in SetPositionCmdAsync: an int position, the
         // mode, then an int timeout.
         object[] param = new object[] { position, mode, timeout };

         // A synchronous request runs on the caller's thread. Anything else goes to the single
         // pool thread reserved in the constructor.
         if ((mode & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous)
            SetPositionCmdAsync(param);
         else
            MTBThreadPool.StartThread(m_SetPositionThreadID, param);
         return true;
      }

      /// <summary>
      /// if an element has been changed, it has to be informed the node
      /// this method is called from a device on receipt of a message or from the children if any properties have been changed.
      /// </summary>
      /// <param name="elem">the changed element</param>
      /// <param name="enableEvents">true means, the event is enabled</param>
      public override void OnElementChanged(MTBCtrlChangerElement elem, bool enableEvents)
      {
         if (elem != null)
         {
            // Element positions are zero-based and m_Position is one-based, so the element at
            // index 2 is current when m_Position is 3.
            int elpos = elem.Position + 1;

            // adjust to new magnification
            if (elpos > 0 && elpos == m_Position)
            {
               double mag = 1; double newMag = 1; double newApert = -1;
               lock (MagnificationParametersSynchronizer)
               {
                  mag = m_MagnificationParameters.ObjectiveMagnification;
                  // An element that is not an objective counts as magnification 1 with aperture
                  // -1.
                  if (elem is MTBCtrlObjective)
                  {
                     newMag = ((MTBCtrlObjective)elem).Magnification;
                     newApert = ((MTBCtrlObjective)elem).Aperture;
                  }
                  // The old objective factor is divided out and the new one multiplied in. For
                  // example, a total of 100 with a 10x objective becomes 100 / 10 * 20 = 200 with
                  // a 20x objective. This relies on the stored objective magnification being
                  // nonzero; a zero makes the total infinite or NaN.
                  double total = (m_MagnificationParameters.TotalMagnification / mag) * newMag;


                  m_MagnificationParameters.TotalMagnification = total;
                  m_MagnificationParameters.ObjectiveNumericalAperture = newApert;
                  m_MagnificationParameters.ObjectiveMagnification = newMag;
                  m_MagnificationParameters.TotalAperture = newApert;

                  // This calls the base method, not this class's override, because the override
                  // multiplies the total by the objective magnification again.
                  base.UpdateTotalMagnification(m_MagnificationParameters);
               }
            }
         }

         base.OnElementChanged(elem, enableEvents);
      }

      public override void OnTargetPositionChanged(short targetPosition)
      {
         // The old position is captured before the base call. OnSetPositionCompleted needs it to
         // take the difference between correction values of the new and old positions.
         m_LastPosition = m_Position;         
         base.OnTargetPositionChanged(targetPosition);

         // is the stage on scan (7x2) level?
         m_Scanner.WaitReady(20000);
         // Only SP6_2 to SP6_5 count as scan level. This flag stays set until the next target
         // change and steers OnSetPositionCompleted.
         m_StageWasOnScanPosition = m_Scanner.Position == MTBSlideScannerPosition.SP6_2 || m_Scanner.Position == MTBSlideScannerPosition.SP6_3 || m_Scanner.Position == MTBSlideScannerPosition.SP6_4 || m_Scanner.Position == MTBSlideScannerPosition.SP6_5;
         if (m_StageWasOnScanPosition)
         {
            m_Focus.WaitReady(2000);
            m_FocusPosToRestore = m_Focus.Position;

            // move the focus
            m_Focus.SetPositionCmd(m_FocusPosToRestore - 2000000, MTBCmdSetModes.Synchronous, -1);
         }
      }
   
      /// <summary>Is called when the position has been set.</summary>
      /// <param name="success">true if no error occurred</param>
      protected override void OnSetPositionCompleted(bool success)
      {
         int deltaPos;
         bool onScanLevelNow = m_Scanner.Position == MTBSlideScannerPosition.SP6_2 || m_Scanner.Position == MTBSlideScannerPosition.SP6_3 || m_Scanner.Position == MTBSlideScannerPosition.SP6_4 || m_Scanner.Position == MTBSlideScannerPosition.SP6_5;
         if (m_StageWasOnScanPosition)
         {
            // This branch applies when scan level is still held and parfocal correction is on.
            // Focus is not restored separately here; the correction below moves it from the saved
            // value in one step.
            if (onScanLevelNow == true && m_MicroscopeManager.HasParfocalCorrection && m_MicroscopeManager.ParfocalCorrection == MTBOnOff.On)
            {
               deltaPos = m_FocusPosToRestore;
            }
            else
            {
               // This branch applies when scan level is lost or parfocal correction is off. The
               // saved focus is restored synchronously.
               deltaPos = m_Focus.Position;
               // move the focus (we either have restore the state before moving the stage on scan level or we to move the focus to the correct position)
               m_Focus.SetPositionCmd(m_FocusPosToRestore, MTBCmdSetModes.Synchronous, -1);
            }

            // move focus, x- and y-axis by the value for Parfocality and Parcentality at the new position
            if (onScanLevelNow == true)
            {
               bool waitForFocus = false;
               bool waitForStage = false;
               // The focus target is the saved position plus the change in parfocal value. For
               // example, values of 50 for the old position and 120 for the new one add 70.
               // ParfocalValues is indexed by the one-based positions, so it must cover the
               // highest position.
               if (m_MicroscopeManager.HasParfocalCorrection && m_MicroscopeManager.ParfocalCorrection == MTBOnOff.On)
               {
                  // check if focus position offset is within the limits
                  int posOffset = m_Focus.UseOffset(deltaPos, MTBCtrlContinual.UseOffsetReturn.UserValue);
                  // correct it, by the difference of the new and prev. parfocality value
                  posOffset += m_MicroscopeManager.ParfocalValues[m_Position] - m_MicroscopeManager.ParfocalValues[m_LastPosition];

                  // set the new position
                  if (m_Focus.SetPositionCmd(m_Focus.UseOffset(posOffset, MTBCtrlContinual.UseOffsetReturn.DeviceValue), MTBCmdSetModes.Async, -1) == true)
                     waitForFocus = true;
               }

               // X and Y are corrected the same way, from the parcentral tables for the new and
               // old position.
               if (m_MicroscopeManager.HasParcentralCorrection && m_MicroscopeManager.ParcentralCorrectionOnOff == MTBOnOff.On)
               {
                  // check if x-axis position offset is within the limits
                  int posOffset = m_XAxis.UseOffset(m_XAxis.Position, MTBCtrlContinual.UseOffsetReturn.UserValue);
                  // correct it, by the difference of the new and prev. parcentrality value
                  posOffset += m_MicroscopeManager.ParcentralXValues[m_Position] - m_MicroscopeManager.ParcentralXValues[m_LastPosition];

                  // set the new position
                  if (m_XAxis.SetPositionCmd(m_XAxis.UseOffset(posOffset, MTBCtrlContinual.UseOffsetReturn.DeviceValue), MTBCmdSetModes.Async, -1) == true)
                     waitForStage = true;

                  // check if y-axis position offset is within the limits
                  posOffset = m_YAxis.UseOffset(m_YAxis.Position, MTBCtrlContinual.UseOffsetReturn.UserValue);
                  // correct it, by the difference of the new and prev. parcentrality value
                  posOffset += m_MicroscopeManager.ParcentralYValues[m_Position] - m_MicroscopeManager.ParcentralYValues[m_LastPosition];

                  // set the new position
                  if (m_YAxis.SetPositionCmd(m_YAxis.UseOffset(posOffset, MTBCtrlContinual.UseOffsetReturn.DeviceValue), MTBCmdSetModes.Async, -1) == true)
                     waitForStage = true;
               }

               // wait for completion
               if (waitForFocus == true)
                  m_Focus.SettledEvent.WaitOne(5000);
               // Waits start only after all moves are issued, so focus and stage travel together.
               // Each wait is capped at 5 s, and a timeout is not reported.
               if (waitForStage == true)
               {
                  m_XAxis.SettledEvent.WaitOne(5000);
                  m_YAxis.SettledEvent.WaitOne(5000);
               }
            }
         }

         // silent mode does not effect the focus itself. This means that a change of the parfocal values is only taken into account for the next change of the objective changer.
         // The focus itself is fixed to the previous value. Therefore we need to update the internal values for Focus to the new values so it it does not correct by itself.
         // m_MicroscopeManager.ParfocalCorrectionSilentMode this is a state variable and is set to on automatically if a channel is chosen (to avoid defocussing).
         if (m_MicroscopeManager.HasParfocalCorrection && m_MicroscopeManager.ParfocalCorrection == MTBOnOff.On
            && m_MicroscopeManager.HasParfocalCorrectionSilentMode && m_MicroscopeManager.ParfocalCorrectionSilentModeOnOff == MTBOnOff.On)
         {
            // Silent mode does not move the axes. It only replaces the stored correction offsets,
            // and it applies whether or not scan level was involved.
            m_Focus.SetNewCorrectionOffset(m_MicroscopeManager.ParfocalValues[m_Position], m_MicroscopeManager.ParfocalValues[m_LastPosition]);
         }
         if (m_MicroscopeManager.HasParcentralCorrection && m_MicroscopeManager.ParcentralCorrectionOnOff == MTBOnOff.On
            && m_MicroscopeManager.HasParcentralCorrectionSilentMode && m_MicroscopeManager.ParcentralCorrectionSilentModeOnOff == MTBOnOff.On)
         {
            m_XAxis.SetNewCorrectionOffset(m_MicroscopeManager.ParcentralXValues[m_Position], m_MicroscopeManager.ParcentralXValues[m_LastPosition]);
            m_YAxis.SetNewCorrectionOffset(m_MicroscopeManager.ParcentralYValues[m_Position], m_MicroscopeManager.ParcentralYValues[m_LastPosition]);
         }
         // The base completion runs last, so its notification follows all focus and stage
         // corrections.
         base.OnSetPositionCompleted(success);
      }

      /// <summary>If the position has been changed, this method is called.</summary>
      /// <param name="nPosition">The new position of the objective as added to all objectives in the objective changer.</param>
      /// <remarks>event: positionChanged</remarks>
      public override void OnPositionChanged(int nPosition)
      {
         // If the position is unchanged, nothing is recomputed.
         if (nPosition == m_Position)
            return;

         // adjust magnification
         base.OnPositionChanged(nPosition);
         if (nPosition >= 0)
         {
            double mag = 1; double newMag = 1; double newApert = -1;
            lock (MagnificationParametersSynchronizer)
            {
               mag = m_MagnificationParameters.ObjectiveMagnification;

               if (nPosition > 0 && m_Elements[nPosition - 1] is MTBCtrlObjective)
               {
                  newMag = ((MTBCtrlObjective)m_Elements[nPosition - 1]).Magnification;
                  newApert = ((MTBCtrlObjective)m_Elements[nPosition - 1]).Aperture;
               }
               // Position 0 or a non-objective element uses factor 1. A total of 100 under a 10x
               // objective then becomes 10.
               double total = (m_MagnificationParameters.TotalMagnification / mag) * newMag;

               m_MagnificationParameters.TotalMagnification = total;
               m_MagnificationParameters.ObjectiveNumericalAperture = newApert;
               m_MagnificationParameters.ObjectiveMagnification = newMag;
               m_MagnificationParameters.TotalAperture = newApert;


               // This calls the base method directly; the override below would apply the objective
               // factor a second time.
               base.UpdateTotalMagnification(m_MagnificationParameters);
            }
         }
      }

      public override void UpdateTotalMagnification(MagnificationParameters magnParams)
      {
         double newMag = 1;
         double newApert = -1;

         lock (MagnificationParametersSynchronizer)
         {
            if (m_Position > 0 && m_Elements[m_Position - 1] is MTBCtrlObjective)
            {
               newMag = ((MTBCtrlObjective)m_Elements[m_Position - 1]).Magnification;
               newApert = ((MTBCtrlObjective)m_Elements[m_Position - 1]).Aperture;
            }
            // The incoming total is taken to exclude the objective, and the current objective
            // factor is multiplied in. The caller's object is changed in place.
            magnParams.TotalMagnification = magnParams.TotalMagnification * newMag;
            magnParams.ObjectiveNumericalAperture = newApert;
            magnParams.ObjectiveMagnification = newMag;
            magnParams.TotalAperture = newApert;

            //fire event
            base.UpdateTotalMagnification(magnParams);
         }
      }
      #endregion
      #region IMTBObjectiveChanger
      /// <summary>
      /// gets whether the oil stop is connected to this objective changer
      /// </summary>
      public bool HasOilStop
      {
         get { return m_HasOilStop; }
      }

      /// <summary>
      /// gets/sets the state of the OilStop 
      /// (if activated no Focus-up/focus-down events occur and the focus is not moved.))
      /// </summary>
      /// <remarks>this affects all measurement applications</remarks>
      public bool OilStopActive
      {
         get { return m_OilStopActive; }
         set { m_OilStopActive = value; }
      }

      /// <summary>
      /// this event is fired, when the state of the oil stop has changed
      /// </summary>
      /// <remarks>event: oilStopChanged</remarks>
      public event MTBObjectiveChangerOilStopChangedHandler MTBOilStopChangedEvent;
      #endregion

      /// <summary>
      /// Each class gets its own logger, named after the declaring type.
      /// </summary>
      private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
   }

   public class MTBCtrlReflectorChangerPollux : MTBCtrlCan29StandAloneChanger, IMTBReflectorChanger
   {
      protected Hashtable m_DescriptorEntries;
      private MTBCtrlMicroscopeManagerPollux m_MicroscopeManager;

      /// <summary>The constructor of the reflector changer class.</summary>
      /// <param name="device">The device that is needed to create the bzs messages to access the reflector changer.</param>
      public MTBCtrlReflectorChangerPollux(MTBCtrlDevice device) :
         base(device)
      {
         // The monitoring value is converted from another enum type through its numeric value.
         m_BaseCan29StandAloneComponent.MultipleClientMonitoring = (MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType)(MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2);
         m_DescriptorEntries = new Hashtable();
      }

      /// <summary>
      /// Called if a descriptor belonging to an reflector at a certain position is received.
      /// </summary>
      /// <param name="position">The position of the reflector.</param>
      /// <param name="msgBytes">The byte message containing type of the reflector, its numerical aperture and magnification etc.</param>
      protected void DescriptorChanged(short position, byte[] msgBytes)
      {
         // The key is boxed as int so the int lookups for 16, 17 and 19 match it; a boxed byte key
         // would not be found. Keys do not include the position, so entries from all positions
         // share one table.
         m_DescriptorEntries[(int)msgBytes[2]] = new MTBCan29Descriptor(msgBytes);

         if (msgBytes[2] == 17)
         {
            // name
            string id = ((MTBCan29Descriptor)m_DescriptorEntries[17]).StringVal;

            // When descriptor 19 is missing, the type falls back to "None", which picks the plain
            // element case.
            string type = "None";
            // Determine type of reflector by using its type identifier value
            if (m_DescriptorEntries.ContainsKey(19))
               type = ((MTBCan29Descriptor)m_DescriptorEntries[19]).StringVal;
            
            // readNewNames is true, so a component file element gets its long name from descriptor
            // 16 or the hardware.
            CreateReflectorType(type, id, m_DescriptorEntries, position, true);
         }
      }

      /// <summary>
      /// Create the reflector type of the reflector element. 
      /// <remarks>possitble types are e.g. reflectors, beamsplitters (bs), neutral density filters (nd), etc. 
      /// We have 5 positions (4 reflectors and the empty position) in the reflector changer.
      /// </remarks>
      /// </summary>
      /// <param name="reflType">The type of the reflector we have (e.g. reflector, bs, nd, etc.)</param>
      /// <param name="id">The name of the reflector at the given position.</param>
      /// <param name="descriptorEntries">List of transformed CAN29 descriptors. Descriptors are standard sequences of message characters and definitions.</param>
      /// <param name="position">The position of the reflector.</param>
      /// <param name="readNewNames">Determines whether the relative name should be read again (in case the type of the reflector has been changed).</param>
      /// <returns>true if the reflector is created, otherwise false.</returns>
      protected bool CreateReflectorType(string reflType, string id, Hashtable descriptorEntries, short position, bool readNewNames)
      {
         XmlNode node = null;
         if (id != null)
         {
            if (id == "Reflector.000000-0000-000" || id == "Reflector.none")
               id = string.Empty;
            node = Device.Root.Configuration.ReadXMLComponentsNode("MTBComponents_Reflectors.xml", "Reflector", id);
         }

         MTBCtrlChangerElement reflector = null;
         if (node != null)
         {
            reflector = CreateElementFromXML(position, node);
            if (reflector != null && readNewNames && reflector is MTBCtrlReflector)
            {
               MTBCtrlReflector refl = (MTBCtrlReflector)reflector;
               // Read the long name of the reflector from hardware
               if (descriptorEntries == null || (!descriptorEntries.ContainsKey(16)))
               {
                  byte[] tempValsBytes = (byte[])((MTBCtrlCan29Device)m_MicroscopeManager.Device).ReadDescriptor(true, (short)((ushort)(0x1501 + position)), (byte)(16), null);
                  refl.LongName = MTBTool.ConvertCan29String(tempValsBytes, 4);
               }
               else
               {
                  refl.LongName = ((MTBCan29Descriptor)descriptorEntries[16]).StringVal;
               }
               refl.BuildName();
            }
         }
         else if (descriptorEntries != null)
            switch (reflType.Trim().ToLower())
            {
               case "reflector":
                  reflector = new MTBCtrlReflectorCan29Stands(this, position, descriptorEntries);
                  break;
               case "none":
                  reflector = new MTBCtrlChangerElementCan29Stands(this, position, descriptorEntries);
                  break;
               case "contrast":
                  reflector = new MTBCtrlContrastCan29Stands(this, position, descriptorEntries);
                  break;
               case "optovar":
                  reflector = new MTBCtrlOptovarCan29Stands(this, position, descriptorEntries);
                  break;
               case "filter":
                  reflector = new MTBCtrlFilterReflectorCan29Stands(this, position, descriptorEntries);
                  break;
               case "beamsplitter":
                  reflector = new MTBCtrlBeamSplitterCan29Stands(this, position, descriptorEntries);
                  break;
               default:
                  if (log.IsErrorEnabled)
                     log.Error("Reflector element with unknown type '" + reflType + "' could not be created.");
                  break;
            }

         if (reflector != null)
         {
            // Notify the observer
            OnElementChanged(reflector, true);
            return true;
         }
         else
            return false;
      }
      /// <summary>
      /// Analyzes received bzs message.
      /// </summary>
      /// <param name="msgType">message type</param>
      /// <param name="destAddr">destination address</param>
      /// <param name="sourceAddr">source address</param>
      /// <param name="cmdClass">command class</param>
      /// <param name="cmdNr">command number</param>
      /// <param name="cmdSubNr">command sub number</param>
      /// <param name="PID">process id of the message</param>
      /// <param name="message">message</param>
      protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
      {
         byte[] bytesMsg = null;

         base.AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
         if (message != DBNull.Value)
            bytesMsg = (byte[])message;
         if (bytesMsg == null || bytesMsg.Length == 0)
            return;

         if (msgType != CZCom_MessageType.CZCom_MessageType_CAN29 || sourceAddr != 25 || cmdNr != 21)
            return;

         if (cmdClass == 7)
         {
            if (cmdSubNr == 4)
            {
               object[] data = MTBTool.ConvertCan29Data(bytesMsg, new Type[] { typeof(short), typeof(byte) });
               short reflType = (short)data[0];
               switch (reflType)
               {
                  case 0x1501:
                  case 0x1502:
                  case 0x1503:
                  case 0x1504:
                     // Sets 0x1501 to 0x1504 map to positions 0 to 3.
                     DescriptorChanged((short)(reflType - 0x1501), bytesMsg);
                     break;
               }
            }
         }
      }
      #region MTBCtrlChanger Members
      /// <summary>
      /// inits the component
      /// </summary>
      /// <remarks>
      /// This method is called in the <see cref="MTBRootCtrlComponent"/> InitComponents method. After that,
      /// these components are inited: CAN29Devices; First Init(); then InitFromHardware();
      /// then the others components: First Init(), then InitFromHardware()
      /// </remarks>
      /// <seealso cref="MTBRootCtrlComponent.InitComponents"/>
      public override void Init()
      {
         base.Init();
         m_MicroscopeManager = (MTBCtrlMicroscopeManagerPollux)Device.Root.GetComponentFullConfig("MTBMicroscopeManager");
      }

      // Preload all descriptors of reflectors
      /// <summary>
      /// Does intialisation using the hardware
      /// </summary>
      /// <returns>true if the hardware initialisation succeeded, otherwise false</returns>
      /// <exception cref="MTBException">if any error is occurred</exception>
      public override bool InitFromHardware()
      {
         if (!base.InitFromHardware())
            return false;

         try
         {
            if (!m_Device.Simulated)
            {
               for (short i = 0; i < m_MaxPosition; i++)
               {
                  // Each reflector position has its own descriptor set, so position 2 uses 0x1503.
                  ushort descr_start = (ushort)(0x1501 + i);

                  // Load the name of the reflector at i. This is needed to determine what type of
                  // reflector we have to load from file. Loading it from hardware would be an extremly effort
                  // as the reflector consists of many elements (housing, lens system, ...), we don't know the 
                  // exact type of the reflector and so we have a very bad error handling. So currently this is only 
                  // implemented for standard reflectors. For other types, we accept a smaller error handling and 
                  // derived from the type identifier the type of the element.
                  byte[] tempValsBytes = (byte[])((MTBCtrlCan29Device)m_MicroscopeManager.Device).ReadDescriptor(true, (short)(descr_start), (byte)(17), null);
                  string id = MTBTool.ConvertCan29String(tempValsBytes, 4);
                  
                  // Create a reflector from the component file. If this fails, read the descriptors 
                  // and create the reflector from the hardware values. This is an error situation but 
                  // we cannot do more at the moment.
                  if (!CreateReflectorType(null, id, null, i, true))
                  {
                     // The table is shared by all positions, so it is cleared before descriptors
                     // of this position are gathered.
                     m_DescriptorEntries.Clear();
                     // The name read above is stored as descriptor 17 so the loop below does not
                     // read it again.
                     m_DescriptorEntries[17] = new MTBCan29Descriptor(tempValsBytes);
                     // load the static values
                     for (int j = 0; j <= 6; j++)
                     {
                        if (j != 1) // relative name has already been read
                        {
                           tempValsBytes = (byte[])((MTBCtrlCan29Device)m_MicroscopeManager.Device).ReadDescriptor(true, (short)(descr_start), (byte)((byte)(16 + j)), null);
                           m_DescriptorEntries[16 + j] = new MTBCan29Descriptor(tempValsBytes);
                        }
                     }
                     
                     // The type comes from descriptor 19, read in the loop above.
                     string reflType = ((MTBCan29Descriptor)m_DescriptorEntries[19]).StringVal;
                     // With the new id we can create a reflector of the valid type using the descriptors already loaded
                     switch (reflType.Trim().ToLower())
                     {
                        case "reflector":
                           // A reflector reads four groups of five descriptors (48-52, 64-68,
                           // 80-84 and 96-100), then descriptor 101.
                           for (int j = 0; j < 4; j++)
                           {
                              for (int k = 0; k <= 4; k++)
                              {
                                 tempValsBytes = (byte[])((MTBCtrlCan29Device)m_MicroscopeManager.Device).ReadDescriptor(true, (short)(descr_start), (byte)((byte)(48 + j * 16 + k)), null);
                                 m_DescriptorEntries[48 + j * 16 + k] = new MTBCan29Descriptor(tempValsBytes);
                              }
                           }
                           // Load empty stringstage index too
                           tempValsBytes = (byte[])((MTBCtrlCan29Device)m_MicroscopeManager.Device).ReadDescriptor(true, (short)(descr_start), (byte)(101), null);
                           m_DescriptorEntries[101] = new MTBCan29Descriptor(tempValsBytes);
                           break;
                        case "contrast":
                           // A contrast element reads descriptors 33 to 37.
                           for (int j = 0; j < 5; j++)
                           {
                              tempValsBytes = (byte[])((MTBCtrlCan29Device)m_MicroscopeManager.Device).ReadDescriptor(true, (short)(descr_start), (byte)((byte)(33 + j)), null);
                              m_DescriptorEntries[33 + j] = new MTBCan29Descriptor(tempValsBytes);
                           }
                           break;
                        case "optovar":
                           tempValsBytes = (byte[])((MTBCtrlCan29Device)m_MicroscopeManager.Device).ReadDescriptor(true, (short)(descr_start), (byte)(32), null);
                           m_DescriptorEntries[32] = new MTBCan29Descriptor(tempValsBytes);
                           break;
                        case "beamsplitter":
                           // A beamsplitter reads descriptors 38 to 43.
                           for (int j = 0; j < 6; j++)
                           {
                              tempValsBytes = (byte[])((MTBCtrlCan29Device)m_MicroscopeManager.Device).ReadDescriptor(true, (short)(descr_start), (byte)((byte)(38 + j)), null);
                              m_DescriptorEntries[38 + j] = new MTBCan29Descriptor(tempValsBytes);
                           }
                           break;
                        case "none":
                           break;
                        case "filter":
                           break;
                        default:
                           if (log.IsErrorEnabled)
                              log.Error("Reflector element with unknown type '" + reflType + "' could not be read.");
                           break;
                     }
                     // A null id skips the component file, so the element is built from the loaded
                     // descriptors by type. readNewNames is false because descriptor 16 is already
                     // loaded.
                     if (!CreateReflectorType(reflType, null, m_DescriptorEntries, i, false))
                      {
                        if (log.IsErrorEnabled)
                           log.Error("Error: Not possible to create reflector at position " + i);
                     }
                  }
               }
            }
         }
         catch (Exception x)
         {
            // Any read or build failure is rethrown as a hardware init error with the original
            // exception as the cause.
            throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), MTBExceptionCode.FinishInitError, x);
         }
         return true;
      }
      #endregion

      private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
   }
}
