/*
 * Edits one reflector position's light source and mirror settings, which are stored as descriptor
 * entries and accessed through an MTBConfigIOPhoenix object. ReflectorPosition must be set first,
 * because DecrId derives the descriptor id from it. After that, ReadSettings fills the controls
 * and SaveSettings writes them back. Entry 112 holds either an LED bit mask or the 0x10 HXP flag,
 * and entry 113 holds a mirror code of 0, 1 or 2. Entry 17 is read and written back after either
 * of those is saved.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
    public partial class UCReflectorSettings : UserControl
    {
        public UCReflectorSettings()
        {
            InitializeComponent();
        }

        private int m_Position;

        [Description("Reflector Position")]
        public int ReflectorPosition 
        { 
            get 
            { 
                return m_Position; 
            } 
            set 
            { 
                m_Position = value;
                // Example: position 3 shows "Position 3:".
                labelPos.Text = string.Format("Position {0}:", m_Position);
            } 
        }

        public void ReadSettings(bool hasColibri, bool hasMirror, MTBConfigIOPhoenix io, bool isColibri7)
        {
            // In isColibri7 mode the HXP and LED buttons are hidden, six LED boxes are shown, and
            // all six are relabeled.
            radioButtonHXP1.Visible = !isColibri7;
            radioButtonLED1.Visible = !isColibri7;
            checkBoxLED5.Visible = isColibri7;
            checkBoxLED6.Visible = isColibri7;
            panelLED1.Width = isColibri7 ? 338 : 229;
            panelLED1.Left = isColibri7 ? 2 : 106;
            if (isColibri7)
            {
                checkBoxLED1_1.Text = "UV";
                checkBoxLED2_1.Text = "V";
                checkBoxLED3_1.Text = "B";
                checkBoxLED4_1.Text = "C";
                checkBoxLED5.Text = "G/Y";
                checkBoxLED6.Text = "R";
            }

            // These Enabled flags also gate SaveSettings, so a disabled section is never written.
            panelColibri.Enabled = hasColibri;
            panelMirror.Enabled = hasMirror;

            if (hasColibri)
            {

                ushort colibri =
                    io.ReadUShortDescriptorEntry(PhxNode.Main, this.DecrId, 112);
                // HXP is chosen only outside isColibri7 mode; in that mode bit 0x10 is ignored.
                // Example: 0x05 checks LED boxes 1 and 3.
                if ((colibri & 0x10) != 0 && !isColibri7)
                {
                    radioButtonHXP1.Checked = true;
                }
                else
                {
                    radioButtonLED1.Checked = true;
                    checkBoxLED1_1.Checked = ((colibri & 0x01) != 0);
                    checkBoxLED2_1.Checked = ((colibri & 0x02) != 0);
                    checkBoxLED3_1.Checked = ((colibri & 0x04) != 0);
                    checkBoxLED4_1.Checked = ((colibri & 0x08) != 0);
                    checkBoxLED5.Checked = ((colibri & 0x20) != 0);
                    checkBoxLED6.Checked = ((colibri & 0x40) != 0);
                }
            }

            if (hasMirror)
            {
                // Values other than 0, 1 and 2 leave the mirror buttons as they were.
                byte mirror = io.ReadByteDescriptorEntry(PhxNode.Main, this.DecrId, 113);

                switch (mirror)
                {
                    case 0:
                        radioButtonNone1.Checked = true;
                        break;
                    case 1:
                        radioButtonLeft1.Checked = true;
                        break;
                    case 2:
                        radioButtonRight1.Checked = true;
                        break;
                }
            }
        }

        private PhxDescriptorID DecrId
        {
            get
            {
                // Example: position 1 gives 4096 + 1281 = 5377 and position 2 gives 5378; the
                // default position 0 gives 5376.
                return (PhxDescriptorID)(4096 + 1281 + ReflectorPosition - 1);
            }
        }

        public void SaveSettings(MTBConfigIOPhoenix io)
        {
            if (panelColibri.Enabled)
            {
                // Written in UShort format; only colibri[1] carries the mask and colibri[0] stays
                // 0. Example: LED boxes 1 and 2 give 0x03.
                byte[] colibri = new byte[2];

                // HXP writes 0x10 alone, and the LED boxes are not included.
                if (this.radioButtonHXP1.Checked)
                    colibri[1] = 0x10;
                else
                    colibri[1] = (byte)((checkBoxLED1_1.Checked ? 0x01 : 0) +
                                      (checkBoxLED2_1.Checked ? 0x02 : 0) +
                                      (checkBoxLED3_1.Checked ? 0x04 : 0) +
                                      (checkBoxLED4_1.Checked ? 0x08 : 0) +
                                      (checkBoxLED5.Checked ? 0x20 : 0) +
                                      (checkBoxLED6.Checked ? 0x40 : 0));

                io.WriteDescriptorEntry(PhxNode.Main, this.DecrId,
                                        112, Can29DescriptorEntryDataFormat.UShort, colibri);
            }

            if (panelMirror.Enabled)
            {
                byte[] mirror = new byte[1];

                // Right is tested before Left, and anything else is stored as 0.
                if (radioButtonRight1.Checked)
                    mirror[0] = 2;
                else if (radioButtonLeft1.Checked)
                    mirror[0] = 1;
                else
                    mirror[0] = 0;

                io.WriteDescriptorEntry(PhxNode.Main, this.DecrId, 
                                        113, Can29DescriptorEntryDataFormat.UByte, mirror);
            }

            if (panelMirror.Enabled || panelColibri.Enabled)
            {
                // Read and rewrite reflector name
                string name = 
                            io.ReadTextDescriptorEntry(PhxNode.Main, this.DecrId, 17);
                io.WriteDescriptorEntry(PhxNode.Main, this.DecrId,
                    17, Can29DescriptorEntryDataFormat.Text, name);
            }
        }

        private void radioButtonLED1_CheckedChanged(object sender, EventArgs e)
        {
            // HXP shares this panel, so checking HXP unchecks LED and also runs this handler,
            // which disables the LED boxes.
            panelLED1.Enabled = radioButtonLED1.Checked;
        }
    }

}
