// Stands in for the third-party ColorProgressBar control (namespace ColorProgressBar) used by the
// PeCon CO2 calibration page of the configuration editor: a progress bar drawn in BarColor.
using System.Drawing;
using System.Windows.Forms;

namespace ColorProgressBar
{
	public class ColorProgressBar : ProgressBar
	{
		public enum FillStyles
		{
			Solid,
			Dashed,
		}

		private Color m_BarColor = Color.Blue;
		private Color m_BorderColor = Color.Black;

		public ColorProgressBar()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
		}

		public Color BarColor
		{
			get { return m_BarColor; }
			set { m_BarColor = value; Invalidate(); }
		}

		public Color BorderColor
		{
			get { return m_BorderColor; }
			set { m_BorderColor = value; Invalidate(); }
		}

		public FillStyles FillStyle { get; set; }

		protected override void OnPaint(PaintEventArgs e)
		{
			int range = Maximum - Minimum;
			int width = range <= 0 ? 0 : (int)((long)(Width - 2) * (Value - Minimum) / range);
			using (Brush bar = new SolidBrush(m_BarColor))
			using (Pen border = new Pen(m_BorderColor))
			{
				e.Graphics.FillRectangle(bar, 1, 1, width, Height - 2);
				e.Graphics.DrawRectangle(border, 0, 0, Width - 1, Height - 1);
			}
		}
	}
}
