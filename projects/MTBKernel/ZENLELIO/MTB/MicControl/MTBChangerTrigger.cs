/*
 * Gives changer devices a trigger whose positions are plain short values with no unit scaling.
 * Every public method first throws NotControllable unless the owning changer's Accessibility has
 * the readOnly bit. Setters also check the lock: overloads without a client ID refuse any lock
 * through IsLocked, while those with one refuse only a lock held by another client. Index-based
 * calls then compare the index with m_MaxTriggerPositionListLength before handing off to a
 * protected virtual hook. The hooks here do nothing (reads yield an empty array or Int16.MinValue,
 * writes return false), so a subclass has to override them to reach the device.
 */
namespace ZENLELIO.MTB.MicControl {
	using System;

	using log4net;

	using ZENLELIO.MTB.Api;

	/// <summary>
	/// Implementaion of a changer trigger
	/// </summary>
	public abstract class MTBChangerTrigger : MTBBaseTrigger, IMTBChangerTrigger {
		#region data
		/// <summary>
		/// The changer given to the constructor, also handed to the base class; each public method
		/// reads its Accessibility and lock state at call time, so the checks follow the current
		/// state.
		/// </summary>
		protected MTBCtrlChanger m_OwnerChanger;
		#endregion

		#region cld
		public MTBChangerTrigger(MTBCtrlChanger changer) : base(changer) {
			m_OwnerChanger = changer;
		}
		#endregion
		#region auxiliary methods for subclasses
		/// <summary>
		/// Reading the list uses focusTrigger, because GetTriggerPositionList calls this hook
		/// without a mode and relies on this default.
		/// </summary>
		protected virtual short[] ReadTriggerPositionList(MTBTriggerMode mode = MTBTriggerMode.focusTrigger) {
			return new short[0];
		}
		/// <summary>
		/// A false return from a write hook means nothing was sent; it is also the result the
		/// public setters pass back.
		/// </summary>
		protected virtual bool SetTriggerPositionListCmd(short[] list) { return false; }
		protected virtual short ReadTriggerPositionListEntry(int index) {
			return Int16.MinValue;
		}
		protected virtual bool SetTriggerPositionListEntryCmd(int index, short entry) { return false; }

		/// <summary>
		/// By default every out value is the minimum of its type and the result is false, which
		/// GetTriggerStepDefinition passes on unchanged.
		/// </summary>
		protected virtual bool ReadTriggerStepDefinition(out short startPosition, out short stepSize, out int numOfSteps) {
			startPosition = Int16.MinValue;
			stepSize = Int16.MinValue;
			numOfSteps = int.MinValue;
			return false;
		}
		protected virtual bool SetTriggerStepDefinitionCmd(short startPosition, short stepSize, int numOfSteps) { return false; }
		#endregion


		#region IMTBChangerTrigger
		/// <summary>
		/// Reads only check accessibility; a lock held by anyone does not block them.
		/// </summary>
		public short[] GetTriggerPositionList() {
			if ((m_OwnerChanger.Accessibility & AccessRights.readOnly) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			return ReadTriggerPositionList();
		}

		public bool SetTriggerPositionList(short[] list) {
			if ((m_OwnerChanger.Accessibility & AccessRights.readOnly) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			if (m_OwnerChanger.IsLocked)
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

			return SendTriggerPositionList(list);
		}
		/// <summary>
		/// Applies the truncation and end-marker rules and sends the list.
		/// </summary>
		private bool SendTriggerPositionList(short[] list) {
			// idx outlives the loop: it ends at the index of the first Int16.MinValue, or at the
			// number of values copied if no marker is met.
			int idx;
			short[] usedList = new short[list.Length];
			for (idx = 0; idx < Math.Min(list.Length, m_MaxTriggerPositionListLength); idx++) {
				usedList[idx] = list[idx];
				// The end marker is copied before the break, so idx points at it and the resize
				// below keeps it.
				if (list[idx] == Int16.MinValue)
					break;
			}
			// Add an end, if the whole list is not used.
			if (idx < m_MaxTriggerPositionListLength) {
				// Example with a maximum of 8: {3, 5} gives idx 2 and sends {3, 5, MinValue}; {3,
				// MinValue, 9} stops at idx 1 and sends {3, MinValue}; an empty list sends
				// {MinValue}. Eight or more values without a marker keep the first 8 and get no
				// marker.
				Array.Resize(ref usedList, idx + 1);
				usedList[idx] = Int16.MinValue;
			} else
				Array.Resize(ref usedList, idx);

			return SetTriggerPositionListCmd(usedList);
		}
		/// <summary>
		/// Checks the client lock and then sends the list with the same rules as the server
		/// overload, so this client's own lock does not refuse it.
		/// </summary>
		public bool SetTriggerPositionList(string clientID, short[] list) {
			if ((m_OwnerChanger.Accessibility & AccessRights.readOnly) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			if (m_OwnerChanger.IsLockedForOtherClient(clientID))
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

			return SendTriggerPositionList(list);
		}

		public short GetTriggerPositionListEntry(int index) {
			if ((m_OwnerChanger.Accessibility & AccessRights.readOnly) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			// An index outside 0 to maximum minus one is not an error: it returns Int16.MinValue,
			// the same value the default hook returns.
			if ((index < 0) || (index >= m_MaxTriggerPositionListLength))
				return Int16.MinValue;

			return ReadTriggerPositionListEntry(index);
		}

		public bool SetTriggerPositionListEntry(int index, short entry) {
			if ((m_OwnerChanger.Accessibility & AccessRights.readOnly) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			if (m_OwnerChanger.IsLocked)
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

			// The range check comes after the lock check, so a locked changer throws even for a
			// bad index; an index out of range returns false without calling the hook.
			if ((index < 0) || (index >= m_MaxTriggerPositionListLength))
				return false;

			return SetTriggerPositionListEntryCmd(index, entry);
		}
		public bool SetTriggerPositionListEntry(string clientID, int index, short entry) {
			if ((m_OwnerChanger.Accessibility & AccessRights.readOnly) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			// Passes when the lock is free or belongs to clientID.
			if (m_OwnerChanger.IsLockedForOtherClient(clientID))
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
			if ((index < 0) || (index >= m_MaxTriggerPositionListLength))
				return false;

			return SetTriggerPositionListEntryCmd(index, entry);
		}

		/// <summary>
		/// The out values come straight from the hook, with no range or lock check.
		/// </summary>
		public bool GetTriggerStepDefinition(out short startPosition, out short stepSize, out int numOfSteps) {
			if ((m_OwnerChanger.Accessibility & AccessRights.readOnly) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			return ReadTriggerStepDefinition(out startPosition, out stepSize, out numOfSteps);
		}
		public bool SetTriggerStepDefinition(short startPosition, short stepSize, int numOfSteps) {
			if ((m_OwnerChanger.Accessibility & AccessRights.readOnly) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			if (m_OwnerChanger.IsLocked)
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

			return SetTriggerStepDefinitionCmd(startPosition, stepSize, numOfSteps);
		}
		/// <summary>
		/// Differs from the overload above only in the lock check.
		/// </summary>
		public bool SetTriggerStepDefinition(string clientID, short startPosition, short stepSize, int numOfSteps) {
			if ((m_OwnerChanger.Accessibility & AccessRights.readOnly) == 0)
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			if (m_OwnerChanger.IsLockedForOtherClient(clientID))
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

			return SetTriggerStepDefinitionCmd(startPosition, stepSize, numOfSteps);
		}
		#endregion
	}
}
