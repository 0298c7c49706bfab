/*
 * Shows and edits the parameter set number of one channel on one node through an MTBConfigIOCAN29
 * link. Init must run first, because Read and Save address the node and channel it stores. Read
 * fetches the value with class 24, Save sends it with class 25; both use command 177, sub 6 and
 * the channel as the first payload byte.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// The parameter set of one PeCon controller channel (class 24/25, command 177, sub 6, packet =
	/// channel), as ReportPeconModule reads it.
	/// </summary>
	public class UCPeconParameterSet : UserControl
	{
		private Label labelParameterSet;
		private NumericUpDown numericParameterSet;
		private short m_node;
		private byte m_channel;

		public UCPeconParameterSet()
		{
			this.labelParameterSet = new Label();
			this.numericParameterSet = new NumericUpDown();
			this.labelParameterSet.Location = new Point(0, 4);
			this.labelParameterSet.Size = new Size(100, 20);
			this.labelParameterSet.Text = "Parameter Set";
			this.numericParameterSet.Location = new Point(104, 0);
			this.numericParameterSet.Size = new Size(60, 20);
			// With the default minimum of 0 and this maximum, the value always fits the single
			// byte that Save casts it to.
			this.numericParameterSet.Maximum = 255;
			this.Controls.Add(this.labelParameterSet);
			this.Controls.Add(this.numericParameterSet);
			this.Size = new Size(170, 24);
		}

		public void Init(MTBConfigIOCAN29 io, byte node, byte channel)
		{
			m_node = node;
			m_channel = channel;
			// The label only reflects the new channel when Init is called. Before that it reads
			// "Parameter Set" with no number.
			this.labelParameterSet.Text = "Parameter Set " + channel;
		}

		public void Read(MTBConfigIOCAN29 io)
		{
			this.numericParameterSet.Value = io.ReadByte(m_node, 24, 177, 6, new byte[] { m_channel }, 500, 1, -1);
		}

		public void Save(MTBConfigIOCAN29 io)
		{
			// The payload is the channel byte followed by the new set number.
			io.ReadByte(m_node, 25, 177, 6, new byte[] { m_channel, (byte)this.numericParameterSet.Value }, 500, 1, -1);
		}
	}
}
