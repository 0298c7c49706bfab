using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZENLELIO.MTB.MTBMonitor
{
	/// <summary>
	/// Combination of TextBox and DropDown Menu.
	/// May save and display History.
	/// </summary>
	internal class UCComboBox : ComboBox
	{
		private System.Windows.Forms.Timer	m_Timer1;
		private System.Windows.Forms.Timer	m_Timer2;
		/// <summary>
		/// Only the most recent arguments are kept; earlier ones in a burst are dropped.
		/// </summary>
		private EventArgs					m_EventArgs;		// Hold Event args of TextChanged event to suppress many events while typing
		private int							m_TextChangedDelay;
		private int							m_TextHistoryDelay;


		/// <summary>
		/// The delay until TextChanged event is raised to suppress many events while the user is still typing.
		/// </summary>
		[Description("The delay [ms] until TextChanged Event is raised"), DefaultValue(1000)]
		public int TextChangedDelay
		{
			get { return m_TextChangedDelay; }
			set { m_TextChangedDelay = value; }
		}
		/// <summary>
		/// Update History if the user stopped typing automatically after a while.
		/// </summary>
		[Description("The delay [ms] until History is updated. If 0, use UpdateHistory function."), DefaultValue(5000)]
		public int TextHistoryDelay
		{
			get { return m_TextHistoryDelay; }
			set { m_TextHistoryDelay = value; }
		}

		
		// Initializing
		public UCComboBox()
		{
			TextChangedDelay = 1000;
			TextHistoryDelay = 5000;

			m_Timer1 = new System.Windows.Forms.Timer();
			m_Timer1.Tick += new EventHandler(m_Timer1_Tick);

			m_Timer2 = new System.Windows.Forms.Timer();
			m_Timer2.Tick += new EventHandler(m_Timer2_Tick);
		}


		/// <summary>
		/// Start timer to delay the TextChanged event. 
		/// Make sure that the event is only raised if the user stopped typing for a while.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnTextChanged(EventArgs e)
		{
			// Stop Timer 1
			m_Timer1.Stop();

			// Restart timeout
			m_Timer1.Interval	= TextChangedDelay;
			// Every keystroke restarts the full interval, so only the last change in a burst of
			// typing reaches subscribers. Windows Forms timers reject an interval of zero or less,
			// so TextChangedDelay must be at least 1.
			m_Timer1.Start();

			// Memorize sender argument for later evaluation
			m_EventArgs			= e;
		}
		/// <summary>
		/// Timeout: Raise TextChanged event.
		/// </summary>
		private void m_Timer1_Tick(object sender, EventArgs e)
		{
			// Stop Timer 1
			m_Timer1.Stop();
			// Exit running Timer 2
			m_Timer2.Stop();
			// With a delay of 0 no automatic history update runs; the caller must invoke
			// UpdateHistory.
			if (TextHistoryDelay > 0)
			{
				// Start Timer 2 to update History if user stopped typing for a while
				m_Timer2.Interval = TextHistoryDelay;
				// Each tick of the first timer restarts this one, so the history is written only
				// after TextChangedDelay plus TextHistoryDelay of no typing, e.g. 1000 + 5000 =
				// 6000 ms.
				m_Timer2.Start();
			}
			// Raise TextChanged event
			base.OnTextChanged(m_EventArgs);
		}
		/// <summary>
		/// History Update starts automatically if the user stopped typing;
		/// </summary>
		private void m_Timer2_Tick(object sender, EventArgs e)
		{
			m_Timer2.Stop();
			// This runs on the UI thread, so changing Items here needs no marshalling.
			UpdateHistory();
		}

		/// <summary>
		/// Save entry in History and remove older entries if necessary.
		/// </summary>
		public void UpdateHistory()
		{
			// Add current text to History unless it is already there
			if (!this.Items.Contains(this.Text))
				this.Items.Insert(0, this.Text);

			// Remove entries until ListBox is at max height
			while (this.Items.Count > 8)
				this.Items.RemoveAt(8);
		}

		/// <summary>
		/// Write access to History (e.g. from registry).
		/// Read access to History (e.g. to save it to registry).
		/// </summary>
		public StringCollection History
		{
			set
			{
				// Entries are appended to the existing items without duplicate checks or the
				// eight-entry limit.
				if (value != null)
				{
					// Transfer entries
					foreach (String s in value)
						Items.Add(s);
				}
			}
			get
			{
				StringCollection sc = new StringCollection();;

				// Transfer entries
				for (int n=0; n<Items.Count; n++)
					sc.Add((String)Items[n]);
			
				return sc;
			}
		}

	}
}
