/*
 * Groups several components behind one batch command. Components are appended to a list whose IDs
 * are published through BatchComponents. Each public SetPosition overload checks accessibility and
 * locking, then delegates to the virtual SetPositionCmd, which subclasses override to move the
 * devices. Overloads without a timeout forward MTB_TIMEOUT_INFINITE.
 */
namespace ZENLELIO.MTB.MicControl
{
   using System.Collections.Generic;
   using log4net;
   using ZENLELIO.MTB.Api;

   public class MTBCtrlBatchCommander : MTBCtrlComponent, IMTBBatchCommander
   {
      /// <summary>
      /// Holds the batch components in insertion order; nothing here removes entries or rejects
      /// duplicates.
      /// </summary>
      protected List<MTBCtrlComponent> m_BatchComponents;

      public MTBCtrlBatchCommander(MTBCtrlDevice device)
         : base(device)
      {
         // Registers SETPOSITION with the standard location mode in the mode table inherited from
         // MTBCtrlComponent.
         m_AvailableCmdSetModes["SETPOSITION"] = MTBCmdSetModes.LOCATION_STANDARD;
         m_BatchComponents = new List<MTBCtrlComponent>();
      }

      public void AddBatchComponent(MTBCtrlComponent comp)
      {
         // Appends without a null or duplicate check, so a component added twice is listed twice
         // in BatchComponents.
         m_BatchComponents.Add(comp);
      }

      #region Commands

      /// <summary>
      /// Base hook that reports success without sending anything; a subclass must override it for
      /// SetPosition to have any effect on devices.
      /// </summary>
      protected virtual bool SetPositionCmd(short[] positions, MTBCmdSetModes mode, int timeout)
      {
         return true;
      }

      #endregion

      #region IMTBBatchCommander Members

      # region Properties

      /// <summary>
      /// Builds a fresh array of IDs on each read, in insertion order, so callers can change it
      /// without touching the list; with no components it is empty.
      /// </summary>
      public string[] BatchComponents
      {
         get
         {
            List<string> compNames = new List<string>();
            for (int i = 0; i < m_BatchComponents.Count; i++)
            {
               compNames.Add(m_BatchComponents[i].ID);
            }
            return compNames.ToArray();
         }
      }

      #endregion

      #region Methods

      /// <summary>
      /// Throws the not-controllable error when neither accessibility bit with value 2 or 4 is set:
      /// an m_Accessibility of 1 fails, while 2, 4 or 6 pass.
      /// </summary>
      public bool SetPosition(short[] positions, MTBCmdSetModes mode, int timeout)
      {
         // set position of all sub devices contained into this component
         // MTBCmdSetModes mode specifies what "short[] position" actually means (which kind of movement)
         // "int timeout" specifies a number of milliseconds after which the command should be aborted.
         //               A negative value is equivalent to infinite (automatic abortion due to time-out disabled).

         // check congfigured accessibility
         if (((int)m_Accessibility & 6) == 0)
            throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE);

         // Rejects the call while any lock is held, whoever holds it; the clientID overloads below
         // let the lock holder through.
         if (IsLocked)
            throw new MTBException(MTBResource.Instance.GetResString("errLocked"), (MTBExceptionCode)ZEISSDEF.MTB_E_LOCKED);

         return this.SetPositionCmd(positions, mode, timeout);
      }

      public bool SetPosition(short[] positions, MTBCmdSetModes mode)
      {
         return this.SetPosition(positions, mode, ZEISSDEF.MTB_TIMEOUT_INFINITE);
      }

      #region Locking

      public bool SetPosition(string clientID, short[] positions, MTBCmdSetModes mode, int timeout)
      {
         // check congfigured accessibility
         if (((int)m_Accessibility & 6) == 0)
            throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), (MTBExceptionCode)ZEISSDEF.MTB_E_NOTCONTROLLABLE);

         // Passes when the lock is free or held by clientID, so the holder can still command the
         // batch.
         if (this.IsLockedForOtherClient(clientID))
            throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), (MTBExceptionCode)ZEISSDEF.MTB_E_WRONGLOCKINGID);

         return this.SetPositionCmd(positions, mode, timeout);
      }

      public bool SetPosition(string clientID, short[] positions, MTBCmdSetModes mode)
      {
         return this.SetPosition(clientID, positions, mode, ZEISSDEF.MTB_TIMEOUT_INFINITE);
      }

      #endregion

      #endregion

      #endregion
   }
}
