using System;
using System.Xml;
using System.Globalization;
using System.Diagnostics;
using System.Collections;
using System.Reflection;
using ZENLELIO.MTB.Api;
using log4net;

//Helpers
using ZENLELIO;
using ZENLELIO.MTB;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{

	/// <summary>
	/// Zustand des Controls für eine kontinuierliche Einheit
	/// </summary>
	public class MTBCtrlContinual : MTBCtrlComponent, IMTBContinual
	{

    /// <summary>
    /// Basisklasse für einen Kontinuierliche Einheit (Lupe, Scanner, Laser, KD,...)
    /// </summary>
    /// <param name="device">Reference to the device control</param>
    public MTBCtrlContinual(MTBCtrlDevice device):base(device)
    {
      m_IsOnLimit       = MTBLimits.None;
      m_PositionScales  = new MTBScales();
      m_PositionDefaultUnit  = String.Empty;
      m_InvertDirectionSimulated = 1;
			m_ExplicitStepWidth = 1;
			m_Trigger = null;
			m_AvailableTriggerModes = MTBTriggerMode.Undefined;
      m_TargetPositionAlwaysValid = false;
      m_AvailableCmdSetModes [ "SETPOSITION" ] = MTBCmdSetModes.Synchronous | MTBCmdSetModes.Relative;
      m_AvailableCmdSetModes [ "SETTRIGGERMODE" ] = MTBCmdSetModes.Synchronous;
    }


    /// <summary>
    /// Direct access to the current position without a call to the refresh 
    /// thread and without type checks.
    /// </summary>
    public int Position
    {
      get { return m_Position; }
			set { m_Position = value; } // MTB-2276
    }


    /// <summary>
    /// Converts the internal sorted position unit list into a hash table of double
    /// for ActiveX and Com object.
    /// </summary>
    public MTBScales PositionScales
    {
      get { return m_PositionScales; }
    }


    /// <summary>
    /// Raise position changed events unconditionally.
    /// </summary>
    /// <param name="position"></param>
    public void OnPositionChangedForced(int position)
    {
      Hashtable convertedPositions = GetScaledPositions( position );

      if ( MTBPositionChangedEvent != null)
      {
        foreach ( MTBContinualPositionChangedHandler ev in MTBPositionChangedEvent.GetInvocationList() )
        {
          try 
          {
            // Each subscriber is called asynchronously with the same hashtable of positions in all
            // units. A subscriber whose dispatch throws is unsubscribed so it cannot fail later
            // notifications.
            AsyncHelper.FireAndForget(m_UniqueName, ev, new object[] {convertedPositions } );
          }
          catch (Exception ex1) 
          {
            // Achtung: Das hier ist nicht das volle Exception-Handling, sondern ein Notnagel
            MTBPositionChangedEvent -= ev;
            AsyncHelper.TraceEventException(ex1, MTBPositionChangedEvent);
          }
        }
      }
    }


    /// <summary>
    /// Darf NIEMALS Benutzer-Quittungen auslösen (direkt, über Wertänderung, etc.)
    /// </summary>
    /// <param name="position">new position</param>
    public override void OnPositionChanged( int position )
    {
      // Unchanged positions are filtered out here. Use OnPositionChangedForced to notify even when
      // the value has not changed.
      if ( position == m_Position )
			{
        return;
			}

      OnPositionChangedForced( position );
    }


		/// <summary>
    /// Wird aufgerufen, wenn der TargetPosition-Wert sprunghaft geändert wird. Falls nicht von diesem Client
		/// bewirkt, protokollieren wir ein Event.
    /// </summary>
    /// <param name="targetPosition">Neue erwartete Zielposition.</param> 
		public virtual void OnTargetPositionChanged( int targetPosition )
		{
			// The settled state is reset and the settled position is set to a sentinel, so the
			// next settle report always differs and raises a settled event.
			m_SettledEvent.Reset();
			m_SettledPosition = int.MinValue;  // Settled-Flag setzen

			// DeviceBusy
			m_Device.UpdateComponentIsBusy( m_ID, BusyState.BusyForced );

			// Events raisen
			OnTargetPositionChangedRaw( targetPosition );
		}

		/// <summary>
    /// Wird aufgerufen, wenn der TargetPosition-Wert sprunghaft geändert wird. Falls nicht von diesem Client
		/// bewirkt, protokollieren wir ein Event. Darf NIEMALS Benutzer-Quittungen auslösen (direkt, über Wertänderung, etc.)
    /// </summary>
    /// <param name="targetPosition">Neue erwartete Zielposition.</param> 
    public virtual void OnTargetPositionChangedRaw ( int targetPosition )
    {
      // Umgerechnet auf die Einheiten auf *_ALLEN_* verfügbaren Einheiten.
      Hashtable convertedPositions = GetScaledPositions( targetPosition );
      
      if ( MTBTargetPositionChangedEvent != null)
      {
        foreach ( MTBContinualTargetPositionChangedHandler ev in MTBTargetPositionChangedEvent.GetInvocationList() )
        {
          try 
          {
            AsyncHelper.FireAndForget(m_UniqueName, ev, new object[] {convertedPositions } );
          }
          catch (Exception ex1) 
          {
            // Achtung: Das hier ist nicht das volle Exception-Handling, sondern ein Notnagel
            MTBTargetPositionChangedEvent -= ev;
            AsyncHelper.TraceEventException(ex1, MTBTargetPositionChangedEvent);
          }
        }
      }
    }

    
    /// <summary>
		/// Wird aufgerufen, wenn der Refresh eine Settled-Position ermittelt.
    /// </summary>
    /// <param name="position">Neue Istposition</param> 
		public void OnPositionSettledRaw( int position )
    {
			if ( ! m_TargetPositionAlwaysValid )
			{
      	// Unless the target is configured as permanently valid, it is cleared to the sentinel
      	// after settling. Relative moves then start from the actual position.
      	m_TargetPosition = int.MinValue; // nach einem Settle-Event ist die Zielposition nicht mehr interessant
			}

			// SettledEvent raisen. 
			// Wichtig: Wir schicken eine Quittung, aber nur, falls wir wirklich neu geschwungen haben. (settledState gegen settledPosition)
			if ( position != m_SettledPosition )
			{
	      // Umgerechnet auf die Einheiten auf *_ALLEN_* verfügbaren Einheiten.
				Hashtable convertedPositions = GetScaledPositions( position );

				if ( MTBPositionSettledEvent != null)
				{
					foreach ( MTBContinualPositionSettledHandler ev in MTBPositionSettledEvent.GetInvocationList() )
					{
						try 
						{
							AsyncHelper.FireAndForget(m_UniqueName, ev, new object[] {convertedPositions } );
						}
						catch (Exception ex1) 
						{
							// Achtung: Das hier ist nicht das volle Exception-Handling, sondern ein Notnagel
							MTBPositionSettledEvent -= ev;
							AsyncHelper.TraceEventException(ex1, MTBPositionSettledEvent);
						}
					}
				}
			}
    }

    
    /// <summary>
    /// Wird aufgerufen, wenn der Refresh eine Settled-Position ermittelt. 
    /// (User-Events dürfen erzeugt werden. MessageBoxes sind aber verboten.)
    /// </summary>
    /// <param name="position">Neue Istposition</param> 
		public override void OnPositionSettled( int position )
    {
			OnPositionSettledRaw( position );

			// Busy is cleared here only for the older CAN protocol. With m_IsCan29 set, clearing
			// busy is left to other code.
			if ( m_IsCan29 == false )
			{ // CAN proto <= 28
				// DeviceBusy
				m_Device.UpdateComponentIsBusy( m_ID, BusyState.NotBusy );
			}
    }


    /// <summary>
    /// Wird aufgerufen, wenn der Refresh eine Anschlag ermittelt. 
    /// In Ableitung Events auslösen, wennn 1) dieser Client den Wert hätte auslösen müssen 
    /// 2) der Wert auf dem Zielgerät (siehe "virtuelle Bedienung") ausgelöst wurde.
    /// 3) eine virtuelle Motorisiert-Komponenten den Wert auslöst, die parallel zu einer realen Komponente
    ///    existiert
    /// 4) Im Simulationsmode, d.h. in fast allen Fällen
    /// </summary>
    /// <param name="state">Neuer Zustand</param> 
    /// <param name="limit">Schalter, auf den das Ereignis referenziert ist.</param> 
		public virtual void OnHWLimitReached( bool state, MTBLimits limit )
    {
      // When the direction is inverted in software rather than by the device, the hardware end
      // stops are swapped, so clients see the limit on the side they think of as minimum or
      // maximum.
      if ( m_InvertDirectionSimulated < 0 )
      { // invert limit position
        if      ( limit == MTBLimits.Upper ) limit = MTBLimits.Lower;
        else if ( limit == MTBLimits.Lower ) limit = MTBLimits.Upper;
      }

      if ( MTBHWLimitReachedEvent != null)
      {
        foreach ( MTBContinualHWLimitReachedHandler ev in MTBHWLimitReachedEvent.GetInvocationList() )
        {
          try 
          {
            AsyncHelper.FireAndForgetRaw(ev, new object [] {state, limit} );
          }
          catch (Exception ex1) 
          {
            // Achtung: Das hier ist nicht das volle Exception-Handling, sondern ein Notnagel
            MTBHWLimitReachedEvent -= ev;
            AsyncHelper.TraceEventException(ex1, MTBHWLimitReachedEvent);
          }
        }
      }
    }


    /// <summary>
    /// Liest die Zielposition direkt von der Hardware.
    /// </summary>
    /// <returns>Gerätespezifische Position in AD-Einheiten </returns>
    public virtual int ReadTargetPosition()
    {
      return m_TargetPosition;
    }


    /// <summary>
    /// Liest die Position direkt von der Hardware.
    /// </summary>
    /// <returns>Gerätespezifische Position in AD-Einheiten, -1 wenn nicht verfügbar</returns>
    public virtual int ReadPosition()
    {
      return -1;
    }


		/// <summary>
		/// Nichtmanuelle Position auf der Hardware einstellen. Kommen wir im MTB nicht vor,
    /// ist aber der bequemste Weg, um den Zustand zu upgedaten.
		/// </summary>
    /// <returns>
		/// Erfolg: true (Causes a blocking familiy update)
    /// </returns>
    public virtual bool SetPositionCmd( int position, MTBCmdSetModes mode, int timeout )
    {
      // The return value tells whether a blocking family update is needed.
      switch ( m_Motorization )
      {
        case MTBMotorization.None:
        {
          // Der sendet keinen Befehl (Position könnte auch manuell verstellt sein)
          // Also nehmen wir sie, wie sie ist:
          if ( position == m_Position )
          {
            return false;   
          }
          else
          {
            UpdatePosition( position );
            UpdateSettled( position );
            return false ;               // fakt.: kein Familyupdate
          }
        }

        case MTBMotorization.Motorized:
        {
          // Hat keine Berechtigung.
          throw new MTBException(MTBResource.Instance.GetResString("errPositionSet"), MTBExceptionCode.CannotExecute);
        } // Keine default-Case, niemals!

        case MTBMotorization.AutoMotorized:
        {
          // Werden verstellt. Aber danach muss sowieso ein Bedarfs-Update erfolgen. (reale Position über Events)
          if ( position == m_Position )
          {
            return false ;    // kein Family-Update
          }
          else
          {
            return true ;     // Family-Update notwendig
          }
        } // Keine default-Case, niemals!
      }

      // This is reached only for motorization values not handled above.
      return true ;
    }


    /// <summary>
    /// Liefert für alle verfügaren Einheiten die umgerechnete Position.
    /// </summary>
    /// <param name="position">Gerätespezifische Position in AD-Einheiten</param>
    /// <returns>Hashtable mit allen Ui-Einheiten</returns>
    public virtual Hashtable GetScaledPositions( int position )
    {
      Hashtable convertedPositions = new Hashtable();

      // The hashtable holds one entry per configured scale, keyed by that scale's key, so every
      // client gets all units at once.
      for ( int index = 0; index < m_PositionScales.Count; index++ )
      {
        double scaledValue = m_PositionScales.GetByIndex ( index ).GetScaledValue ( position ) ;
        convertedPositions.Add( m_PositionScales.GetKey ( index ) , scaledValue );
      }

      return convertedPositions;
    }


    /// <summary>
    /// Umrechnen aus double in AD-Wert. Considers typical- and maximum deviation. 
    /// </summary>
    /// <param name="position"></param>
    /// <param name="unit"></param>
    /// <param name="mode"></param>
    /// <remarks>
    /// Performance note: GetPosition, SetPosition, UpdatePosition 
    /// are expensive and do a lot of hashtable lookups to backtranslate positions
    /// to AD-values. Consider using a cache.
    /// </remarks>
    /// <returns></returns>
    public virtual int GetPositionADValue( double position, string unit, MTBCmdSetModes mode )
    {
      double alignedPos = position;

      // Only devices that cannot move relatively by themselves have the relative offset resolved
      // here into an absolute position. Otherwise the position passes through unchanged and the
      // Relative flag is left for the command to handle.
      if ( !m_HasRelativePositioning && ( ( mode & MTBCmdSetModes.Relative ) != 0 ) )
      {
        // Position explizit berechnen und andere Einheiten belassen
        if ( m_TargetPosition != int.MinValue )
        { // Repeat relative movement
          // The previous target is the base, so repeated relative moves accumulate from where the
          // unit is heading rather than from where it currently is. Example: target 10.0 mm plus a
          // step of 0.5 gives 10.5 even while the unit is still at 9.2.
          alignedPos = m_PositionScales [ unit ].GetScaledValue( m_TargetPosition ) + position;
        }
        else
        { // Filters don't have targetpostion, use position instead
          int currentPos;
          // While monitoring, the cached position is current; otherwise the value is read from
          // hardware. A return of -1 from ReadPosition would be scaled like any other AD value.
          if (this.IsMonitoring) currentPos = m_Position;
          else currentPos =  ReadPosition();
          alignedPos = m_PositionScales [ unit ].GetScaledValue( currentPos ) + position;
        }


        // Avoid invalid "jump to end positions" if halfway in between end positions
        double maxPos = GetMaxPosition( unit );
        double minPos = GetMinPosition( unit );
        // The sum is clamped to the configured range of the unit, so a relative step past an end
        // stop lands exactly on the end position. Example: a range of 0..100, a current 98 and a
        // step of +5 give 100, not 103.
        if ( alignedPos > maxPos ) alignedPos = maxPos;
        else
          if ( alignedPos < minPos ) alignedPos = minPos;
      }

      int adValue = m_PositionScales [ unit ].GetADValue ( alignedPos ) ;

      return adValue;
    }


		/// <summary>
		/// Einstellbarer Maximalwert
		/// Wird eventuell von der (Hardware-)Verbindung benötigt
		/// </summary>
    /// <returns>Position in Hardware-Einheiten</returns>
    public int MaxPositionADValue
    {
			get
			{
			  return m_MaxPositionADValue;
			}
			set
			{
				m_MaxPositionADValue = value;
			}
    }



		/// <summary>
		/// Einstellbarer Minimalwert
		/// Wird eventuell von der (Hardware-)Verbindung benötigt
		/// </summary>
		/// <returns>Position in Hardware-Einheiten</returns>
    public int MinPositionADValue
    {
			get
			{
				return m_MinPositionADValue;
			}
			set
			{
				m_MinPositionADValue = value;
			}
    }


    /// <summary>
    /// Durchschnittliche Abweichung vom eingestellten Wert in AD-Wert.
    /// </summary>
    /// <returns>Abweichung in AD-Wert</returns>
    public int TypADDeviation
    {
      get { return m_TypADDeviation; }
			set { m_TypADDeviation = value; }
    }


    /// <summary>
    /// Maximale mögliche Abweichung vom eingestellten Wert in AD-Wert.
    /// </summary>
    /// <returns>Maximale Abweichung in AD-Wert</returns>
    public int MaxADDeviation
    {
      get { return m_MaxADDeviation; }
			set { m_MaxADDeviation = value; }
    }


    public int InvertDirectionSimulated
    {
      get { return m_InvertDirectionSimulated; }
    }


		/// <summary>
    /// Allows a direct update of the target position
		/// </summary>
		/// <param name="targetPosition"></param>
    public virtual void UpdateTargetPosition( int targetPosition )
    {
      m_TargetPosition = targetPosition;

      // Events raisen
	    OnTargetPositionChangedRaw( targetPosition );
    }


		/// <summary>
		/// Instiantiates new trigger object for arbitrary devices.
		/// </summary>
		/// <returns>Trigger creation succeeded.</returns>
		protected virtual bool CreateTrigger()
		{
			return false; // To be overridden by child classes if required.
		}


		/// <summary>
    /// Liest einen XML-Node und initialisiert die Unit über die aktuell vorhandenen Daten.
    /// </summary>
    /// <param name="node">XML-Node mit den Initialisierungsdaten für dieses Device</param>
    /// <param name="toCompare">Bei einem Omnidrive-MTB wird das *selbe Object* mehrmalls InitFromXML unterzogen.
    ///  Die Daten, die selektiv neu geladen werden, stecken im übergebenen Objekt.
    /// </param>
    public override void InitFromXML( XmlNode node, MTBCtrlIdent toCompare )
    {
      if ( node == null )
				return ; // Gibt nichts zu lesen

			if ( log.IsDebugEnabled ) log.Debug("InitFromXML");
      base.InitFromXML( node, toCompare );

			try
			{
				XmlNode axeSectionNode = node [ "SettleWaitTime" ];
				if ( axeSectionNode != null )
				{
					m_SettleWaitTime = Double.Parse( axeSectionNode.InnerXml, CultureInfo.InvariantCulture );
					// A negative settle time is replaced with 1 second.
					if ( m_SettleWaitTime < 0.0 ) // MTB-414
						m_SettleWaitTime = 1.0; // Default if FW sends a negative value
				}

        XmlNode scalesNode = node["PositionScales"];
        // A missing PositionScales, ADRange, MaxDeviation or TypDeviation node makes these lookups
        // throw. The catch below turns that into a configuration parse failure.
        axeSectionNode = scalesNode["ADRange"];
        String strADDeviation = ( axeSectionNode.Attributes["MaxDeviation"] ).InnerXml;
        m_MaxADDeviation = Int32.Parse((strADDeviation));
        strADDeviation = ( axeSectionNode.Attributes["TypDeviation"] ).InnerXml;
        m_TypADDeviation = Int32.Parse((strADDeviation));
        // StepWidth is optional and keeps its default of 1 AD unit when the attribute is absent.
        if ( axeSectionNode.Attributes["StepWidth"] != null ) // MTB-1610
        {
          strADDeviation = ( axeSectionNode.Attributes["StepWidth"] ).InnerXml;
          m_ExplicitStepWidth = Int32.Parse((strADDeviation));
        }

        axeSectionNode = node["InvertDirection"];  // In Node <ExplicitCfg> !
        if ( axeSectionNode != null )
        {
          m_InvertDirectionWanted = bool.Parse( axeSectionNode.InnerXml );
          if ( m_HasInvertDirection == false && m_InvertDirectionWanted == true )
          {
            // The inversion is simulated only when the device cannot invert by itself but the
            // configuration asks for it. The scales below are then built inverted, and the
            // end-stop events are swapped.
            m_InvertDirectionSimulated = -1;  // Think positive
          }
        }

        // This must run after the InvertDirection check because the scales are built using the
        // simulated inversion flag.
        m_PositionScales.InitFromXML( scalesNode, ref m_PositionDefaultUnit,
							(m_InvertDirectionSimulated == -1) );
        // MTB-775 Exception might be an irreperable setup problem. Do not ignore.
        if ( m_PositionScales.Count == 0 ) 
          throw new MTBException( MTBResource.Instance.GetResString("errDefaultScale"), MTBExceptionCode.DRVScaleMissing, m_ID);

				// The AD range is taken from the default unit, so m_PositionDefaultUnit must name
				// an existing scale once InitFromXML has filled it in.
				m_MinPositionADValue = m_PositionScales[ m_PositionDefaultUnit ].MinADValue; 
				m_MaxPositionADValue = m_PositionScales[ m_PositionDefaultUnit ].MaxADValue; 

        axeSectionNode = node["TriggerModes"];
        if ( axeSectionNode != null )
        {
					// Trailing spaces and commas are trimmed so that a flag list such as "A, B,"
					// still parses as a combined enum value.
					m_AvailableTriggerModes = (MTBTriggerMode)System.Enum.Parse(typeof(MTBTriggerMode), axeSectionNode.InnerXml.TrimEnd(new char[] {' ',','}));
        }
			
				
			}
			catch ( Exception ex1 )
			{
				// Any parse error, including the missing-scale exception above, is wrapped as a
				// ConfigFileParseFailure that names this unit.
				throw new MTBException( MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile,
          ex1, "Continual \"" + this.Name + "\"");
			}

			// Compare to old system iff exists
			if ( toCompare != null && !ConfigurationHasChanged )
			{
				MTBCtrlContinual testAgainst = (MTBCtrlContinual)toCompare;
				if ( m_PositionDefaultUnit != testAgainst.m_PositionDefaultUnit ||
						m_InvertDirectionSimulated != testAgainst.m_InvertDirectionSimulated
					)
				{
					ConfigurationHasChanged = true;
				}
			}
    }

		/// <summary>
		/// Reads available data from the target device.
		/// </summary>
		/// <returns></returns>
		public override bool InitFromHardware()
		{
			if(!base.InitFromHardware())
			{
				return false; // Base node creation or communication failure
			}

			// A trigger is created only if the configuration declared some trigger modes. The base
			// CreateTrigger returns false, so m_Trigger stays null unless a subclass overrides it.
			if( (int)m_AvailableTriggerModes > 0)
			{
				if(CreateTrigger() == true)
				{
					m_Trigger.AvailableTriggerModes = m_AvailableTriggerModes;
					m_Trigger.InitFromHardware();
				}
			}

			return true;
		}



    /// <summary>
		/// Liefert, ob der angegebene Wert den Gerätenormen entspricht oder um den 
		/// aktuellen Offset verschoben ist.
    /// </summary>
    /// <param name="originalValue">position in original units</param>
    /// <param name="returnType">userspace oder devicespace rückgabe</param>
    /// <returns>originalValue = Gerätenorm
		/// diffValue = skaliert mit offset
		/// </returns>
    public virtual int UseOffset(int originalValue, UseOffsetReturn returnType )
    {
      return originalValue;
    } // end UseOffset



    /// <summary>
    /// Liefert die minimale mögliche Position
    /// </summary>
    /// <param name="unit">Einheit</param>
    /// <returns>Position in Hardware-Einheiten</returns>
    public double GetMinPosition( string unit )
    {
      return m_PositionScales [ unit ].MinScaledValue;
    }


    /// <summary>
    /// Liefert die maximale mögliche Position
    /// </summary>
    /// <param name="unit">Einheit</param>
    /// <returns>Position in Hardware-Einheiten</returns>
    public double GetMaxPosition( string unit )
    {
      return m_PositionScales [ unit ].MaxScaledValue;
    }


		/// <summary>
		/// Durchschnittliche Abweichung vom eingestellten Wert in den angegebenen Einheiten.
		/// </summary>
		/// <param name="unit">Einheit</param>
		/// <returns>Abweichung in den angegebenen Einheiten</returns>
		public double TypicalDeviation( string unit )
		{
			// Half a step width is added because a requested value can be off by up to half an
			// increment after rounding to the step grid. Example: ScaleFac 0.01, TypADDeviation 3
			// and step width 2 give |0.03 + 0.01| = 0.04 units.
			return Math.Abs(m_TypADDeviation * m_PositionScales [ unit ].ScaleFac + StepWidth( unit ) / 2);
		}


		/// <summary>
		/// Maximale mögliche Abweichung vom eingestellten Wert in den angegebenen Einheiten.
		/// </summary>
		/// <param name="unit">Einheit</param>
		/// <returns>Abweichung in den angegebenen Einheiten</returns>
		public double MaxDeviation( string unit )
		{
			return Math.Abs(m_MaxADDeviation * m_PositionScales [ unit ].ScaleFac + StepWidth( unit ) / 2);
		}


		/// <summary>
		/// Das kleinste Inkrement in den angegebenen Einheiten.
		/// </summary>
		/// <param name="unit">Einheit</param>
		/// <returns>Schrittweite in den angegebenen Einheiten</returns>
		public double StepWidth( string unit )
		{
			// The step width is taken as an absolute value, so a negative ScaleFac (an inverted
			// scale) still yields a positive increment.
			return Math.Abs(m_ExplicitStepWidth * m_PositionScales[ unit ].ScaleFac);
		}


    /// <summary>
    /// Darf nur gesetzt werden, wenn die subklasse eine eigene Wertdefinition hat
    /// </summary>
    public MTBLimits IsOnHWLimit
    {
      get { return m_IsOnLimit; }
      set { m_IsOnLimit = value; }
    }


    /// <summary>
    /// Für bidirektionale Komponenten wird die Zielposition genutzt, die letzte 
    /// anderslautende Istposition für unidirektionale
    /// </summary>
    /// <param name="unit">Einheit</param>
    /// <returns>Position in unit-Einheiten</returns>
    public virtual double GetPosition( string unit )
    {
      // Either read or write access is enough to query or move. Only a client with neither is
      // rejected.
      if ( ( m_Accessibility & ( MTBAccessibility.Simulated | MTBAccessibility.Available ) ) == 0 )
			{ // Client hat keine Berechtigung !
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			}

      // Without the monitoring thread the cache may be stale, so the position is read from
      // hardware first. Updating it can raise change events.
      if ( ! this.IsMonitoring )
      {
		    UpdatePosition( ReadPosition() ); // re-cache
      }

      return m_PositionScales [ unit ].GetScaledValue( m_Position );
    }


    /// <summary>
    /// Verstellt die Position synchron.
    /// </summary>
    /// <param name="clientID">LockingKey diese Clients (unique)</param>
    /// <param name="position">Position in HW-Einheiten</param>
    /// <param name="unit">Einheit</param>
    /// <param name="mode">Art der Verstellung</param>
    /// <returns>True, wenn verstellt wurde</returns>
		public virtual bool SetPosition( string clientID, double position, string unit, MTBCmdSetModes mode )
		{
      if ( ( m_Accessibility & ( MTBAccessibility.Simulated | MTBAccessibility.Available ) ) == 0 )
			{ // Client hat keine Berechtigung !
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			}
			// This variant checks the lock against the caller's key. The variants without a client
			// ID refuse whenever any lock is held.
			if ( this.IsLockedForOtherClient(clientID) )
      {
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
      }

      int posADValue = GetPositionADValue( position, unit, mode );
      bool ret = SetPositionCmd( posADValue, mode, -1 );      
      return ret ;
		}


    /// <summary>
    /// Verstellt die Position synchron mit timeout.
    /// </summary>
    /// <param name="clientID">LockingKey diese Clients (unique)</param>
    /// <param name="position">Position in HW-Einheiten</param>
    /// <param name="unit">Einheit</param>
    /// <param name="mode">Art der Verstellung</param>
    /// <param name="timeout">Timeout in Field-Of-View Countdowns vor der Rückkehr ohne Erfolg.</param>
    /// <returns>True, wenn verstellt wurde</returns>
		public virtual bool SetPosition( string clientID, double position, string unit, MTBCmdSetModes mode, int timeout )
		{
      if ( ( m_Accessibility & ( MTBAccessibility.Simulated | MTBAccessibility.Available ) ) == 0 )
			{ // Client hat keine Berechtigung !
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			}
			if ( this.IsLockedForOtherClient(clientID) )
      {
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
      }

      int posADValue = GetPositionADValue( position, unit, mode );
      bool ret = SetPositionCmd( posADValue, mode, timeout );      
      return ret ;
		}


    /// <summary>
    /// Verstellt die Position
    /// </summary>
    /// <param name="position">Position in HW-Einheiten</param>
    /// <param name="unit">Einheit</param>
    /// <param name="mode">Art der Verstellung</param>
    /// <returns>True, wenn verstellt wurde</returns>
    public virtual bool SetPosition( double position, string unit, MTBCmdSetModes mode )
    {
      if ( ( m_Accessibility & ( MTBAccessibility.Simulated | MTBAccessibility.Available ) ) == 0 )
			{ // Client hat keine Berechtigung !
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			}
      if ( IsLocked == true )
      {
        throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
      }

      int posADValue = GetPositionADValue( position, unit, mode );
      return SetPositionCmd( posADValue, mode, -1 );
    }


    /// <summary>
    /// Verstellt die Position mit timeout.
    /// </summary>
    /// <param name="position">Position in HW-Einheiten</param>
    /// <param name="unit">Einheit</param>
    /// <param name="mode">Art der Verstellung</param>
    /// <param name="timeout">Timeout in Field-Of-View Countdowns vor der Rückkehr ohne Erfolg.</param>
    /// <returns>True, wenn verstellt wurde</returns>
    public virtual bool SetPosition( double position, string unit, MTBCmdSetModes mode, int timeout )
    {
      if ( ( m_Accessibility & ( MTBAccessibility.Simulated | MTBAccessibility.Available ) ) == 0 )
			{ // Client hat keine Berechtigung !
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			}
      if ( IsLocked == true )
      {
        throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
      }

      int posADValue = GetPositionADValue( position, unit, mode );
      return SetPositionCmd( posADValue, mode, timeout );
    }


		/// <summary>
		/// Returns the number of defines position units.
		/// </summary>
		/// <returns></returns>
    public int GetPositionUnitCount()
    {
      return m_PositionScales.Count;
    }


    /// <summary>
    /// Name der Einheiten. Der erste Index liefert immer die Standard-Einheit.
    /// </summary>
    /// <param name="index">Position of the position unit from 0 to GetPositionUnitCount() - 1</param>
    /// <returns>Name der Position-Einheit</returns>
    public string GetPositionUnit(int index)
    {
      // Index 0 always returns the default unit. The entry stored at index 0 is then reported at
      // the index where the default unit actually sits, so the two swap places.
      if ( index == 0 )
			{
        return m_PositionScales [ m_PositionDefaultUnit ].Unit;
			}

      if ( (string)m_PositionScales.GetKey ( index ) == m_PositionDefaultUnit )
			{ // Switch 1 and 2
        return m_PositionScales.GetByIndex ( 0 ).Unit ;
			}
   
			return m_PositionScales.GetByIndex ( index ).Unit;
    }


		/// <summary>
		/// Returns target position in specified unit.
		/// </summary>
		/// <param name="unit"></param>
		/// <returns></returns>
		public virtual double GetTargetPosition( string unit )
		{
			if ( ( m_Accessibility & ( MTBAccessibility.Simulated | MTBAccessibility.Available ) ) == 0 )
			{ // Client hat keine Berechtigung !
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
			}

			// Re-caching goes through UpdateTargetPosition, which always raises a target-changed
			// event, even if the value has not changed.
			if ( !this.IsMonitoring )
			{
				UpdateTargetPosition( ReadTargetPosition() ); // re-cache
			}

			return m_PositionScales [ unit ].GetScaledValue( m_TargetPosition );		
		}


		public IMTBContinualTrigger Trigger
		{
			get { return m_Trigger; }
		}

    
		/// <summary>
		/// Komponentenspezifische Funktion zum Aligend eines Objektivierwertes.
		/// Diese Funktion dient nur dazu, die Eingabe zu vereinfachen. Das Ergebnis wird noch nicht
		/// vom FW benützt. Wichtig ist der anschließende SetPosition-Aufruf.
		/// </summary>
    /// <param name="position">Aktuelle Position</param>
    /// <param name="unit">Einheit</param>
		/// <returns>Ausgerichtete Position in unit-Einheiten</returns>
    public double AlignPosition( double position, string unit )
    {
      // A mode of 0 means no Relative flag, so the value is treated as absolute and only snapped
      // to the AD grid of the unit.
      int adPos = GetPositionADValue( position, unit, 0 );
      return m_PositionScales[ unit ].GetScaledValue( adPos );
    }


    /// <summary>
    /// Komponentenspezifische Funktion zur Umrechnung einer Position in alle Einheiten.
    /// Liefert Hashtable und nicht Double, damit alle Einheiten umgerechnet werden.
    /// </summary>
    /// <param name="position">Position</param>
    /// <param name="unit">Einheit</param>
    /// <returns>Hashtable</returns>
    public Hashtable ConvertPositionToAllUnits( double position, string unit )
    {
      // The value is rounded to the AD grid first, so every unit reflects a position the hardware
      // can actually reach.
      int adPos = GetPositionADValue( position, unit, 0 );
      return GetScaledPositions( adPos );
    }
    
    #region Events


    /// <summary>
    /// Wird ausgelöst, wenn die Einheit auf der Zielposition angekommen ist.
    /// </summary>
    public event MTBContinualPositionSettledHandler MTBPositionSettledEvent;

    
    /// <summary>
    /// Wird ausgelöst, wenn die Einheit eine neue Zielposition bekommen hat.
    /// </summary>
    public event MTBContinualTargetPositionChangedHandler MTBTargetPositionChangedEvent;

    
    /// <summary>
    /// Wird ausgelöst, wenn die Einheit sich sprunghaft verstellt hat.
    /// </summary>
    public event MTBContinualPositionChangedHandler MTBPositionChangedEvent;

    
    /// <summary>
    /// Wird ausgelöst, wenn die Einheit den Anschlag statt der eingestellten Postion 
    /// erreicht hat.
    /// </summary>
    public event MTBContinualHWLimitReachedHandler MTBHWLimitReachedEvent;


    #endregion


		// --------------------------------  SubDatentypen  -------------------------
	  
		/// <summary>
		/// Args of UseOffset-Fnktion 
		/// </summary>
		public enum UseOffsetReturn
		{
			DeviceValue = 0x00, // Default
			UserValue  = 0x01
		}

		// --------------------------------  private / protected Mitglieder  -------------------------
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	  
	  protected int           m_MinPositionADValue;  // Einstellbarer Minimalwert, besonders bei Fluggestellen, denen die Endlage des Pics verschweigt.
	  protected int           m_MaxPositionADValue;  // Einstellbarer Maximalwert
	  protected int           m_MaxADDeviation;      // Maximale Abweichung bei der Verstellung, Achtung: Fallunterscheidung bei Änderung des Scaling!
	  protected int           m_TypADDeviation;      // Typische Abweichung bei der Verstellung, Achtung: Fallunterscheidung bei Änderung des Scaling!
		protected int						m_ExplicitStepWidth;	 // MTB-1610 Kstein stepsize can be > 1 to avoid jitter at fine increments
	  protected MTBLimits    m_IsOnLimit;           // Ist die Einheit auf anschlag
  
    protected MTBScales    m_PositionScales;      // Interne Sortierliste der Positionsscalierungen
    protected string       m_PositionDefaultUnit; // Die Hauptposition-Einheit

    protected double       m_SettleWaitTime;      // Settle Wait time in [s]
  
	  // Simulation:
    protected sbyte         m_InvertDirectionSimulated;// Simulated InvertDirection flag KSTG 
    protected bool          m_HasRelativePositioning;  // Whether the device supports relative positioning of itself (KSTG: False)
    protected bool          m_HasInvertDirection;      // Whether the device returns My.Comp/MicroStGeneral(InvDir) in DevDescription XML (KSTG: True)
    protected bool          m_InvertDirectionWanted;  // InvertDirection flag from "TubuScale.cfg" XML

    protected MTBContinualTrigger m_Trigger;
		protected MTBTriggerMode m_AvailableTriggerModes;

    /// <summary>
    /// When true, the target position survives settling and stays available as the base for
    /// relative moves.
    /// </summary>
    protected bool m_TargetPositionAlwaysValid; // If false target and setlled pos become instable if "dampened position" 
                                                // changed, for ex. in DAC lenses (AF6000+40x)
  
  }

}
