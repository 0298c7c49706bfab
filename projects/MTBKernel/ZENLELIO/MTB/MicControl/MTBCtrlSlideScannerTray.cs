using System;
using BelbeNia;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Summary for MTBCtrlSlideScannerTray.
	/// </summary>
	public class MTBCtrlSlideScannerTray : MTBCtrlChangerElement, IMTBSlideScannerTray
	{
		#region constructor and destructor

		/// <summary>Initializes a new instance of the MTBCtrlSlideScannerTray class.</summary>
		/// <param name="changer">The changer which is owner of the tray.</param>
		/// <param name="position">The index in the changer in the range of 0 to n.</param>
		public MTBCtrlSlideScannerTray(
            MTBCtrlChanger changer,
			int position) : base(changer, position)
		{
			// The slide array starts empty rather than null, because OnMTBSlideScannerTrayChanged
			// and GetSlideAvailable read its Length.
			m_ElementType = "MTBSlideScannerTray";
			m_Type = MTBSlideScannerTrayType.Unknown;
			m_MaxNumOfSlides = 0;
			m_NumOfSlides = 0;
			m_SlidesAvailable = new bool[m_MaxNumOfSlides];
			m_WorkingState = MTBSlideScannerTrayWorkingState.Unknown;
		}

		#endregion constructor and destructor
		#region private/internal functions

		/// <summary>
		/// Updates/refreshes all properties and informs all client manager.
		/// </summary>
		/// <param name="type">The physical type of the tray.</param>
		/// <param name="isLoaded">Information whether the slide carrier is loaded.</param>
		/// <param name="maxNumOfSlides">The maximum number of slides which this tray can accomodate.</param>
		/// <param name="numOfSlides">Only appplies to the slide carrier and determines the number of adapters/slides which can be inserted into this tray.</param>
		/// <param name="slidesAvailable">Information whether a certain slide position is physically available.</param>
        public void Update(MTBSlideScannerTrayType type, bool isLoaded, Int16 maxNumOfSlides, Int16 numOfSlides, bool[] slidesAvailable)
		{
            // A SlideTwo tray is always reduced to one slot. If any slides are reported, exactly
            // one available slide is forced; otherwise the reported array is kept, even though its
            // length may then differ from the maximum of 1.
            if (type == MTBSlideScannerTrayType.SlideTwo)
            {
                // --> workaround for problem in fw of slidescanner --> tray two is sent as single slide tray --> cannot be used
                maxNumOfSlides = 1;
                if (numOfSlides > 0)
                {
                    numOfSlides = 1;
                    slidesAvailable = new bool[] { true };
                }
            }

			// Notification must come before the fields are assigned, because the change check
			// compares the new values against the stored ones.
			OnMTBSlideScannerTrayChanged(type, isLoaded, maxNumOfSlides, numOfSlides, slidesAvailable);

            m_Type = type;
			m_IsLoaded = isLoaded;
			m_MaxNumOfSlides = maxNumOfSlides;
			m_NumOfSlides = numOfSlides;
			m_SlidesAvailable = slidesAvailable;
		}
		/// <summary>
		/// Indicates a working state changed.
		/// </summary>
		/// <param name="state">The working state of the tray.</param>
		public void UpdateWorkingState(MTBSlideScannerTrayWorkingState state)
		{
			OnMTBSlideScannerTrayWorkingStateChanged(state);

			m_WorkingState = state;
		}
		#endregion private/internal functions

		#region private/internal events

		/// <summary>
		/// This event message occurs when the slide scanner tray state information changed, 
		/// and a client has to be informed about this changed state.
		/// </summary>
		/// <param name="type">The physical type of the tray.</param>
		/// <param name="isLoaded">Information whether the slide carrier is loaded.</param>
		/// <param name="maxNumOfSlides">The maximum number of slides which this tray can accomodate.</param>
		/// <param name="numOfSlides">Only appplies to the slide carrier and determines the number of adapters/slides which can be inserted into this tray.</param>
		/// <param name="slidesAvailable">Information whether a certain slide position is physically available.</param>
		private void OnMTBSlideScannerTrayChanged(MTBSlideScannerTrayType type, bool isLoaded, Int16 maxNumOfSlides, Int16 numOfSlides, bool[] slidesAvailable)
		{
            // Clients are notified only when some value differs, including any single slot, so
            // repeated identical reports raise no event.
            if (((m_Type == type) &&
                    (m_IsLoaded == isLoaded) &&
                    (m_MaxNumOfSlides == maxNumOfSlides) &&
                    (m_NumOfSlides == numOfSlides)) &&
                ((slidesAvailable.Length == m_SlidesAvailable.Length)))
            {
                bool bSameSlides = true;

                for (int index = 0; index < slidesAvailable.Length; index++)
                {
                    if (slidesAvailable[index] != m_SlidesAvailable[index])
                    {
                        bSameSlides = false;
                        break;
                    }
                }

                if (bSameSlides)
                {
                    //-> Object has the same values as the current state. We do not have to inform a client.
                    return;
                }
            }

            // Client has to be informed about the state changed. 
            if (null != MTBSlideScannerTrayChangedEvent)
            {
                // Each handler is invoked asynchronously on its own. A handler whose dispatch
                // throws is unsubscribed, so one failing client does not stop the others.
                foreach (MTBSlideScannerTrayChangedHandler del in MTBSlideScannerTrayChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, del, new object[] { type, isLoaded, maxNumOfSlides, numOfSlides, slidesAvailable });
                    }
                    catch (Exception ex)
                    {
                        MTBSlideScannerTrayChangedEvent -= del;
                        AsyncHelper.TraceEventException(ex,MTBSlideScannerTrayChangedEvent);
                    }
                }
            }
        }
		/// <summary>
		/// Informs clients that working state has been changed.
		/// </summary>
		/// <param name="state">The state.</param>
		private void OnMTBSlideScannerTrayWorkingStateChanged (MTBSlideScannerTrayWorkingState state)
		{
            // Must run before m_WorkingState is overwritten, or every change would look like no
            // change.
            if (state == m_WorkingState)
            {
                //-> Object has the same values as the current state. We do not have to inform a client.
                return;
            }

            // Client has to be informed about the state changed. 
            if (null != MTBSlideScannerTrayWorkingStateChangedEvent)
            {
                foreach (MTBSlideScannerTrayWorkingStateChangedHandler del in MTBSlideScannerTrayWorkingStateChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, del, new object[] { state });
                    }
                    catch (Exception ex)
                    {
                        MTBSlideScannerTrayWorkingStateChangedEvent -= del;
                        AsyncHelper.TraceEventException(ex, MTBSlideScannerTrayWorkingStateChangedEvent);
                    }
                }
            }
        }

        #endregion private/internal events
		#region MTBCtrlSlideScannerTray work attributes and functions

        private MTBSlideScannerTrayType m_Type;
        private Int16 m_MaxNumOfSlides;
        private Int16 m_NumOfSlides;
        private bool[] m_SlidesAvailable;
        private bool m_IsLoaded;
        private MTBSlideScannerTrayWorkingState m_WorkingState;

        #endregion  Private work attributes and functions

		#region MTBSlideScannerTrayChanger

        public MTBSlideScannerTrayType Type
        {
            get { return (m_Type); }
        }

        public Int16 MaxNumOfSlides
        {
            get { return (m_MaxNumOfSlides); }
        }

        public Int16 NumOfSlides
        {
            get { return (m_NumOfSlides); }
        }

        public bool GetSlideAvailable(Int16 slideIndex)
        {
            if ((slideIndex < 0) || (slideIndex >= m_SlidesAvailable.Length))
            {
                // index out of range
                return (false);
            }

            return (m_SlidesAvailable[slideIndex]);
        }

        public bool IsLoaded
        {
            get { return (m_IsLoaded); }
        }

        /// <summary>
        /// Gets the working state of the tray.
        /// </summary>
        /// <returns>MTBSlideScannerTrayWorkingState.</returns>
        public MTBSlideScannerTrayWorkingState GetWorkingState()
        {
            // Reading the state requires the changer to hold some lock flag; otherwise this throws
            // ObjectNotControllable.
            if ((this.m_Changer.Accessibility & MTBAccessibility.LockFlags) == MTBAccessibility.None)
            {
                // the object is not under control 
                throw (new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable));
            }

            // Without monitoring no events arrive, so the cached value could be stale and is
            // reread from the hardware instead.
            if (!m_Changer.IsMonitoring)
            {
                // We do not receive events because of non event component monitoring. A client need fresh informations. Therefore we
                // have to request data instead of using cached information.
                MTBSlideScannerTrayWorkingState state = ((MTBCtrlTrayChangerPollux)m_Changer).ReadWorkingState(m_Position + 1);

                // raise event message but only if the state has changed.
                OnMTBSlideScannerTrayWorkingStateChanged(state);

                // update state attribute of this tray
                m_WorkingState = state;
            }
            return (m_WorkingState);
        }

        /// <summary>
        /// Sets the working state of the tray.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns></returns>
        public bool SetWorkingState(MTBSlideScannerTrayWorkingState state)
        {
            if ((this.m_Changer.Accessibility & MTBAccessibility.LockFlags) == MTBAccessibility.None)
            {
                // the object is not under control 
                throw (new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable));
            }

            // Only sends the command; m_WorkingState changes when the device reports the new state
            // through an event or a later read.
            bool retVal = ((MTBCtrlTrayChangerPollux)m_Changer).SetWorkingStateCmd(m_Position + 1, state);
            return (retVal);
        }
        #endregion MTBSlideScannerTrayChanger

        #region IMTBSlideScannerTray

		/// <summary>A handler which receives these events is notified when the physical state of the changer has been changed.</summary>
		public event MTBSlideScannerTrayChangedHandler MTBSlideScannerTrayChangedEvent;
		/// <summary>A handler which receives these events is notified when the physical state of the changer has been changed.</summary>
		public event MTBSlideScannerTrayWorkingStateChangedHandler MTBSlideScannerTrayWorkingStateChangedEvent;
        #endregion IMTBSlideScannerTray
    }
}
