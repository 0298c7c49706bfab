using System;
using System.Reflection;
using System.Xml;
using System.Runtime.Remoting;
using System.Diagnostics;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// MTBCtrlObjectiveChanger.
    /// </summary>
    public class MTBCtrlObjectiveChanger : MTBCtrlChanger, IMTBObjectiveChanger
	{
		/// <summary>
		/// Constructor.
		/// </summary>
        /// <param name="device">Parent device.</param>
		public MTBCtrlObjectiveChanger(MTBCtrlDevice device) : base(device)
		{
            // A changer has no oil stop until the XML's HasOilStop says otherwise.
            m_HasOilStop = false;
            m_OilStopActive = false;
		}

        /// <summary>
        /// On OilStop changed.
        /// </summary>
        /// <param name="state">Oilstop state.</param>
        public void OnOilStopChanged(bool state)
        {
            // An unchanged state raises no event; a new one is kept for the next report.
            if (state == m_OilStopActive)
            {
                return;
            }
            m_OilStopActive = state;

            // Invoke event
            if (MTBOilStopChangedEvent != null)
            {
                // Build a list of all event receiver
	            Delegate[] delegates = MTBOilStopChangedEvent.GetInvocationList();
                // Let target invoke its event function in its own context.
                foreach (MTBObjectiveChangerOilStopChangedHandler handler in delegates)
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, handler, new object[] { state });
                    }
                    catch (Exception ex)
                    {
                        MTBOilStopChangedEvent -= handler;
                        AsyncHelper.TraceEventException(ex, MTBOilStopChangedEvent);
                    }
                }
            }
        }
    
        /// <summary>
		/// Initialize from configuration file.
		/// </summary>
        /// <param name="node">XML config data.</param>
        /// <param name="toCompare">Other config data.</param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromXML");
            }
            // The base class reads the positions and elements first. A difference in the oil stop
            // setting only counts when the base has not already flagged a change.
            base.InitFromXML(node, toCompare);

		    try
		    {
			    // Does the objective changer have an oilstop ?
                XmlNode n = node["HasOilStop"];
                // When HasOilStop is absent the constructor default of false stays.
                if (n!=null)
                {
                    string str = n.InnerXml;
                    m_HasOilStop = Boolean.Parse(str);
                }
            }
		    catch (Exception ex)
		    {
			    throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), 
				    MTBExceptionCode.ErrConfigFile,ex,
					new object[] {"ObjectiveChanger \"" + Name + "\""});
		    }

            // Check oilstop availability
            if (toCompare != null && ConfigurationHasChanged == false)
            {
                // Comparing node
                MTBCtrlObjectiveChanger comp = (MTBCtrlObjectiveChanger)toCompare;

                // Check if OilStop is available
                if (m_HasOilStop != comp.m_HasOilStop)
                {
                    ConfigurationHasChanged = true;
                }
            }
		}

        #region MTBCtrlChanger implementation

        /// <summary>
        /// On element changed.
        /// </summary>
        public override void OnElementChanged(MTBCtrlChangerElement elem, bool enableEvents)
	    {
            if (elem != null)
            {
                // Element positions are zero-based while changer positions are one-based, so slot
                // 2 is position 3.
                int targetPosition = elem.Position + 1;

                // Check in element current event
                if ((targetPosition > 0) && (targetPosition == m_Position))
		        {
                    double oldval = 1;
                    double newval = 1;
                    double newaperture = -1;

                    // The old slot is read before base.OnElementChanged replaces it, so the old
                    // magnification can be divided out.
                    if (m_Elements[targetPosition - 1] is MTBCtrlObjective)
			        {
                        oldval = ((MTBCtrlObjective)m_Elements[targetPosition - 1]).Magnification;
			        }

                    // Check current magnification
                    if (elem is MTBCtrlObjective)
			        {
                        newval = ((MTBCtrlObjective)elem).Magnification;
                        newaperture = ((MTBCtrlObjective)elem).Aperture;
			        }

                    // Set new total magnification
                    double totalval = m_MagnificationParameters.TotalMagnification / oldval * newval;
                    MagnificationParameters magn = m_MagnificationParameters;
                    magn.TotalMagnification = totalval;
                    // When the new element is not an objective, the aperture is -1.
                    magn.ObjectiveNumericalAperture = newaperture;
                    magn.TotalAperture = newaperture;
                    base.UpdateTotalMagnification(magn);
		        }
            }
            base.OnElementChanged(elem, enableEvents);
	    }

        /// <summary>
        /// On position changed.
        /// </summary>
        /// <param name="nPosition">Position.</param>
        public override void OnPositionChanged(int nPosition)
	    {
            if (nPosition == m_Position)
            {
                return;
            }

            // Generate position changed event
            base.OnPositionChanged(nPosition);


            // A negative position gives no magnification update, while position 0 counts as no
            // objective, giving factor 1.
            if (nPosition >= 0)
            {
                double oldval = 1;
                double newval = 1;
                double newaperture = -1;
                if ((m_Position > 0) && (m_Elements[m_Position - 1] is MTBCtrlObjective))
		        {
                    oldval = ((MTBCtrlObjective)m_Elements[m_Position - 1]).Magnification;
		        }

                // Check current magnification
                if ((nPosition > 0) && (m_Elements[nPosition - 1] is MTBCtrlObjective))
		        {
                    newval = ((MTBCtrlObjective)m_Elements[nPosition - 1]).Magnification;
                    newaperture = ((MTBCtrlObjective)m_Elements[nPosition - 1]).Aperture;
		        }

                // Set new total magnification
                double totalval = m_MagnificationParameters.TotalMagnification / oldval * newval;
                MagnificationParameters magn = m_MagnificationParameters;
                magn.TotalMagnification = totalval;
                magn.ObjectiveNumericalAperture = newaperture;
                magn.TotalAperture = newaperture;
                base.UpdateTotalMagnification(magn);
            }
        }

        /// <summary>
        /// Update total magnification of immediate device above microscope.
        /// </summary>
        /// <param name="magnParams">Magnification parameters.</param>
        public override void UpdateTotalMagnification(MagnificationParameters magnParams)
	    {
            double newval = 1;
            double newaperture = -1;

            // Check current magnification
            if ((m_Position > 0) && (m_Elements[m_Position - 1] is MTBCtrlObjective))
			{
                newval = ((MTBCtrlObjective)m_Elements[m_Position - 1]).Magnification;
                newaperture = ((MTBCtrlObjective)m_Elements[m_Position - 1]).Aperture;
			}

            // Set new total magnification
            magnParams.TotalMagnification *= newval;
            magnParams.ObjectiveNumericalAperture = newaperture;
            // The total aperture is taken to be the objective's aperture, or -1 when no objective
            // sits at the position.
            magnParams.TotalAperture = newaperture;
            base.UpdateTotalMagnification(magnParams);
	    }

        #endregion

        #region IMTBObjectiveChanger Member

        /// <summary>
        /// Check if objectivechanger has an integrated oil stop.
        /// </summary>
        public bool HasOilStop
        {
            get
            {
                return m_HasOilStop;
            }
        }

        /// <summary>
        /// Verify extended oil stop state.
        /// </summary>
        /// <remarks>
        /// The immersion system has to be raised to its max. Only in this 
        /// state, the oil stop is moveable.
        /// </remarks>
        public bool OilStopActive 
        {
            get
            {
                return m_OilStopActive;
            }
            set
            {
                m_OilStopActive = value;
            }
        }

        #endregion


        #region IMTBObjectiveChanger events

        /// <summary>
        /// OilStop changed event.
        /// </summary>
        public event MTBObjectiveChangerOilStopChangedHandler MTBOilStopChangedEvent;

        #endregion

        #region Protected members

        /// <summary>
        /// Log instance.
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Objectivchanger has an integrated oilstop (P2-CBA).
        /// </summary>
	    private bool m_HasOilStop;

	    /// <summary>
	    /// OilStop is active, means extended to maximum ?
	    /// </summary>
	    protected bool m_OilStopActive;
        #endregion
    }
}
