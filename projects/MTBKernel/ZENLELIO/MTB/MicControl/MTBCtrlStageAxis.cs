////////////////////////////////////////////////////////////////////////
// PROJECT NAME: MTBDeviceControllers
// MODULE NAME:  MTBCtrlStageAxis
// $Revision: 86290 $
// $Date: 2011-02-14 11:44:25 +0100 (Mo, 14 Feb 2011) $
////////////////////////////////////////////////////////////////////////
using System;
using System.Xml;

using log4net;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Controller class for a stage axis (dependand on motorization)
    /// </summary>
    public class MTBCtrlStageAxis : MTBCtrlAxis, IMTBStageAxis
    {
        #region Constructors and destructor

        /// <summary>
        /// Initializes controller depending on used HAL system
        /// </summary>
        /// <param name="device">Parent device that provides communication via driver or appStandard</param>
        public MTBCtrlStageAxis(MTBCtrlDevice device)
            : base(device)
        {
            // These defaults apply until InitFromXML reads a LoadPosition entry.
            m_LoadPosition = LoadPosition.PositiveLimit;
            m_WorkPosition = int.MinValue;
        }

        /// <summary>
        /// Made by MTBCtrlStage: axisNum is 1 for x, 2 for y.
        /// </summary>
        public MTBCtrlStageAxis(MTBCtrlDevice device, int axisNum)
            : this(device)
        {
        }
        #endregion

        #region IMTBAxis Overridings

        /// <summary>
        /// Gets current Busy state - meaning is unclear in special cases for IMTBComponent::IsBusy!
        /// </summary>
        public override BusyState IsBusyState
        {
            get
            {
                return base.IsBusyState;
            }
            set
            {
                // The order of the two steps matters. When the axis becomes busy, the stage is
                // told first. When it becomes idle, its own state is cleared first, because
                // UpdateBusy reads IsBusyState on both axes and would otherwise still see this
                // axis as busy.
                if (value != BusyState.NotBusy)
                {
                    m_Stage.UpdateBusy(value);
                    base.IsBusyState = value;
                }
                else
                {
                    base.IsBusyState = value;
                    m_Stage.UpdateBusy(value);
                }
             }
        }
        #endregion

        #region Public methods

        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null)
                return;

            if (log.IsDebugEnabled) log.Debug("InitFromXML");

            base.InitFromXML(node, toCompare);

            try
            {
				XmlNode loadpos = node["LoadPosition"];
				if (loadpos != null)
                {
					// Trailing spaces and commas are removed before parsing. Case is ignored, so
					// "positivelimit," is accepted. An unknown name throws and is reported as a
					// config error.
					String val = loadpos.InnerXml.TrimEnd(new char[] { ' ' , ','});
					m_LoadPosition = (LoadPosition) Enum.Parse(typeof(LoadPosition), val, true);
				}
			}
			catch (Exception ex)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile,
                    ex, "StageAxis \"" + Name + "\"");
            }

            if (toCompare != null)
            {
                // This cast assumes the comparison component is also a stage axis. Any other type
                // throws InvalidCastException.
                MTBCtrlStageAxis toCompareAxis = (MTBCtrlStageAxis)toCompare;
                if (m_LoadPosition != toCompareAxis.m_LoadPosition)
                    ConfigurationHasChanged = true;
            }
        }
        /// <summary>
        /// Additional initialization if all properties are loaded and all components
        /// are registered in the device component collection.
        /// </summary>
        public override void Init()
        {
            base.Init();
            // The stage is found by its component name. This must come after base.Init, because
            // the stage has to be registered before it can be looked up.
            m_Stage = (MTBCtrlStage)m_Device.GetComponentFullConfig("MTBStage");
        }
        /// <summary>
        /// Event method for positions changed event
        /// </summary>
        /// <param name="position">new position of object</param>
        public override void OnPositionChanged(int position)
        {
			// A position equal to the cached one raises no event and leaves the measurement
			// position unchanged.
			if (position == m_Position)
				return;
            // The measurement position is taken relative to the origin. For example, a device
            // position of 1200 with an origin of 200 gives 1000.
            m_DeviceMeasurementPosition = position - m_DeviceMeasurementOrigin;
            base.OnPositionChanged(position);
        }
        /// <summary>
        /// Event method for position settled event
        /// </summary>
        /// <param name="position">new position of settled component</param>
        public override void OnPositionSettled(int position)
        {
            OnPositionSettledRaw(position);

            // let stage decide about component busy
            BusyState busy = IsBusyState;
            m_IsBusy = BusyState.NotBusy;
            m_Stage.UpdateSettled();
            m_IsBusy = busy;

            // update busy state for objective and nosepiece
            if (!m_IsCan29)
                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
        }
        /// <summary>
        /// Method sets a new measurement position by moving the measurement origin.
        /// </summary>
        protected override bool SetMeasurementPositionCmd(int position)
        {
            // When monitoring is on, the cached position is used. Otherwise the hardware is read.
            int devPos;
            if (!this.IsMonitoring)
                devPos = ReadPosition();
            else
                devPos = m_Position;
            // this is true as long as we do not use relative motion
            int offset = devPos - position;
            m_DeviceMeasurementOrigin = offset;
            m_DeviceMeasurementPosition = position;

            return true;
        }
        /// <summary>
        /// Method that returns the current measurment position
        /// </summary>
        protected override int ReadMeasurementPosition()
        {
            // not yet updated?
            if (!this.IsMonitoring)
            {
                // probably also not needed in monitoring mode, but in 
                // case this method is called in a callback before monitoring is setup
                // it is needed
                int devPos = ReadPosition();
                // When monitoring is off, the position is worked out again from the hardware. When
                // monitoring is on, OnPositionChanged keeps it current.
                m_DeviceMeasurementPosition = devPos - m_DeviceMeasurementOrigin;
            }
            return m_DeviceMeasurementPosition;
        }
        /// <summary>
        /// Method sets a new origin for measurment and updates the measurement position.
        /// </summary>
        protected override bool SetMeasurementOriginCmd(int origin)
        {
            int devPos;
            if (!this.IsMonitoring)
                devPos = ReadPosition();
            else
                devPos = m_Position;
            // this is true as long as we do not use relative motion
            int position = devPos - origin;
            // The origin is set as given, and the position is worked out from it. For example,
            // with the device at 1200 and an origin of 200, the position becomes 1000.
            m_DeviceMeasurementOrigin = origin;
            m_DeviceMeasurementPosition = position;

            return true;
        }
        /// <summary>
        /// Method returns the measurement origin
        /// </summary>
        /// <returns>measurement origin in device AD units</returns>
        protected override int ReadMeasurementOrigin()
        {
            return m_DeviceMeasurementOrigin;
        }
        /// <summary>
        /// Read load work position of stage axis.
        /// </summary>
        /// <returns>
        /// <value>Load</value> if axis on posiition load position, otherwise <value>Work</value>
        /// or <value>Moving</value>
        /// </returns>
        protected override MTBLoadWorkPosition ReadLoadWork()
        {
			// An axis is at the load position only when it sits on the limit chosen in the
			// configuration. The limit is checked before the pending move, so an axis that has
			// reached that limit reports Load even while a load/work move is flagged.
			if (m_LoadPosition == LoadPosition.PositiveLimit && m_IsOnLimit == MTBLimits.Upper)
				return MTBLoadWorkPosition.LOAD;
			if (m_LoadPosition == LoadPosition.NegativeLimit && m_IsOnLimit == MTBLimits.Lower)
				return MTBLoadWorkPosition.LOAD;

            if (m_LoadWorkMovePending)
                return MTBLoadWorkPosition.Moving;
                
            return MTBLoadWorkPosition.WORK;
        }
        #endregion

        #region Protected fields

        /// <summary>
        /// State of stage that contains axis
        /// </summary>
		protected MTBCtrlStage m_Stage;
        /// <summary>
        /// Measurement origin in device AD unit values (not scaled ones)
        /// </summary>
        protected int m_DeviceMeasurementOrigin;
        /// <summary>
        /// Measurement position in device AD unit values (not scaled ones)
        /// </summary>
        protected int m_DeviceMeasurementPosition;
        /// <summary>
        /// Position where axis needs to be after loading
        /// </summary>
        protected LoadPosition m_LoadPosition;
        /// <summary>
        /// Axis is moving to load work position
        /// </summary>
        protected bool m_LoadWorkMovePending;
        /// <summary>
        /// Position for work
        /// </summary>
        protected int m_WorkPosition;
        #endregion

        #region Preparation for logging

        /// <summary>
        /// Logger for this class
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
