/*
 * Builds an objective of a CAN29 stand's changer from a dictionary of device descriptors and
 * exposes its data through IGetObjectiveEntries. Keys are derived from the objective's position:
 * 16 to 29 offset by position times 16, plus 129 + position for the DIC prism. A field is set only
 * when its key exists and the descriptor has the expected data type, so missing or mistyped
 * entries keep the previous value. The descriptor constructor then writes an XML tag for the
 * objective into the user components file. Update later refreshes only immersion, contrast and the
 * DIC prism value.
 */
using System;
using System.Collections.Generic;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl {
    public class MTBCtrlObjectiveCan29Stands : MTBCtrlObjective, IGetObjectiveEntries {
        private string m_OrderNumber;
        private string m_Category;
        private float m_CoverSlipMax;
        private float m_CoverSlipMin;
        private short m_TransmLow;
        private short m_TransmHigh;
        /// <summary>
        /// The copy constructor sets this to 100; the other constructors leave it 0 unless key 129
        /// + position supplies a byte.
        /// </summary>
        private byte m_TLDicPrismType;

        public MTBCtrlObjectiveCan29Stands(MTBCtrlChanger changer, int position)
            : base(changer, position) {
        }

        public MTBCtrlObjectiveCan29Stands(MTBCtrlChanger changer, int position, MTBCtrlObjective source)
            : base(changer, position, source) {
            m_TLDicPrismType = 100;
        }

        /// <summary>
        /// Chains to the plain constructor, not the copying one. A null dictionary returns before
        /// any XML tag is created.
        /// </summary>
        public MTBCtrlObjectiveCan29Stands(MTBCtrlChanger changer, int position, Dictionary<int, MTBCan29Descriptor> descriptors)
            : this(changer, position) {
            if (descriptors == null) {
                return;
            }
            int key;

			// Keys step by 16 per position: for position 2, the name is key 48, the order number
			// 49 and the magnification 50, up to the lower transmission at 61.
			key = 16 + (position * 16);
			if ((descriptors.ContainsKey(key)) && (descriptors[key].DataType == MTBCan29Descriptor.DescriptorDataType.StringD)) {
				m_sName = descriptors[key].StringVal;
			}

			key = 17 + (position * 16);
			if ((descriptors.ContainsKey(key)) && (descriptors[key].DataType == MTBCan29Descriptor.DescriptorDataType.StringD)) {
				m_OrderNumber = descriptors[key].StringVal;
			}

			key = 18 + (position * 16);
			if ((descriptors.ContainsKey(key)) && (descriptors[key].DataType == MTBCan29Descriptor.DescriptorDataType.FloatD)) {
				// Magnification and aperture are rounded to two decimals, so 40.004 becomes 40.
				m_Magnification = Math.Round(descriptors[key].FloatVal, 2);
			}

			key = 19 + (position * 16);
			if ((descriptors.ContainsKey(key)) && (descriptors[key].DataType == MTBCan29Descriptor.DescriptorDataType.FloatD)) {
				m_Aperture = Math.Round(descriptors[key].FloatVal, 2);
			}

			key = 20 + (position * 16);
			if ((descriptors.ContainsKey(key)) && (descriptors[key].DataType == MTBCan29Descriptor.DescriptorDataType.StringD)) {
				string mtbim = descriptors[key].StringVal;
				if (!string.Empty.Equals(mtbim)) {
					// Empty strings keep the previous value. Trailing spaces and commas are
					// trimmed before a case-insensitive Enum.Parse, which throws on an unknown
					// name and so aborts construction.
					m_ImmersionType = (MTBObjectiveImmersionTypes)Enum.Parse(typeof(MTBObjectiveImmersionTypes), mtbim.TrimEnd(new char[] { ' ', ',' }), true);
				}
			}

			key = 21 + (position * 16);
			if ((descriptors.ContainsKey(key)) && (descriptors[key].DataType == MTBCan29Descriptor.DescriptorDataType.StringD)) {
				string ct = descriptors[key].StringVal;
				if (!string.Empty.Equals(ct)) {
					m_ContrastMethod = (MTBContrastTypes)Enum.Parse(typeof(MTBContrastTypes), ct.TrimEnd(new char[] { ' ', ',' }), true);
				}
			}

            key = 22 + (position * 16);
			if ((descriptors.ContainsKey(key)) && (descriptors[key].DataType == MTBCan29Descriptor.DescriptorDataType.UShortD)) {
				m_WorkingDistance = descriptors[key].UShortVal;
			}

			key = 23 + (position * 16);
			if ((descriptors.ContainsKey(key)) && (descriptors[key].DataType == MTBCan29Descriptor.DescriptorDataType.StringD)) {
				m_UniqueName = descriptors[key].StringVal;
			}

			key = 24 + (position * 16);
			if ((descriptors.ContainsKey(key)) && (descriptors[key].DataType == MTBCan29Descriptor.DescriptorDataType.StringD)) {
				string feat = descriptors[key].StringVal;
				if (!string.Empty.Equals(feat)) {
					m_Features = (MTBObjectiveFeatures)Enum.Parse(typeof(MTBObjectiveFeatures), feat.TrimEnd(new char[] { ' ', ',' }), true);
				}
			}

			key = 25 + (position * 16);
			if ((descriptors.ContainsKey(key)) && (descriptors[key].DataType == MTBCan29Descriptor.DescriptorDataType.StringD)) {
				m_Category = descriptors[key].StringVal;
			}

			key = 26 + (position * 16);
			if ((descriptors.ContainsKey(key)) && (descriptors[key].DataType == MTBCan29Descriptor.DescriptorDataType.FloatD)) {
				m_CoverSlipMax = descriptors[key].FloatVal;
			}

			key = 27 + (position * 16);
			if ((descriptors.ContainsKey(key)) && (descriptors[key].DataType == MTBCan29Descriptor.DescriptorDataType.FloatD)) {
				m_CoverSlipMin = descriptors[key].FloatVal;
			}

			key = 28 + (position * 16);
			if ((descriptors.ContainsKey(key)) && (descriptors[key].DataType == MTBCan29Descriptor.DescriptorDataType.ShortD)) {
				// The upper transmission comes from key 28 and the lower one from key 29.
				m_TransmHigh = descriptors[key].ShortVal;
			}

			key = 29 + (position * 16);
			if ((descriptors.ContainsKey(key)) && (descriptors[key].DataType == MTBCan29Descriptor.DescriptorDataType.ShortD)) {
				m_TransmLow = descriptors[key].ShortVal;
			}

            // The DIC prism key does not step by 16: position 2 uses key 131.
            key = 129 + position;
			if ((descriptors.ContainsKey(key)) && (descriptors[key].DataType == MTBCan29Descriptor.DescriptorDataType.UByteD)) {
				m_TLDicPrismType = descriptors[key].ByteVal;
			}

            // The finished objective becomes a tag that is added to the root configuration's user
            // components file and kept as this objective's configuration XML.
            string tagFile = MTBCreateUserComponents.Objective(this);
            MTBCreateUserComponents.AddToUserComponentsFile((IMTBConfiguration)m_Changer.Device.Root.Configuration, tagFile);
            m_sConfigurationXML = tagFile;
        }

        /// <summary>
        /// Uses the same keys and parsing as the constructor with the stored position, but leaves
        /// every other field and the configuration XML untouched.
        /// </summary>
        public void Update(Dictionary<int, MTBCan29Descriptor> descriptors) {
            if (descriptors == null) {
                return;
            }

            int key = 20 + (m_Position * 16);
			if ((descriptors.ContainsKey(key)) && (descriptors[key].DataType == MTBCan29Descriptor.DescriptorDataType.StringD)) {
				string mtbim = descriptors[key].StringVal;
				if (!string.Empty.Equals(mtbim)) {
					m_ImmersionType = (MTBObjectiveImmersionTypes)Enum.Parse(typeof(MTBObjectiveImmersionTypes), mtbim.TrimEnd(new char[] { ' ', ',' }), true);
				}
			}

			key = 21 + (m_Position * 16);
			if ((descriptors.ContainsKey(key)) && (descriptors[key].DataType == MTBCan29Descriptor.DescriptorDataType.StringD)) {
				string ct = descriptors[key].StringVal;
				if (!string.Empty.Equals(ct)) {
					m_ContrastMethod = (MTBContrastTypes)Enum.Parse(typeof(MTBContrastTypes), ct.TrimEnd(new char[] { ' ', ',' }), true);
				}
			}

            key = 129 + m_Position;
			if ((descriptors.ContainsKey(key)) && (descriptors[key].DataType == MTBCan29Descriptor.DescriptorDataType.UByteD)) {
				m_TLDicPrismType = descriptors[key].ByteVal;
			}
        }

        #region IGetObjectiveEntries Members

        /// <summary>
        /// The interface properties return the stored fields as is; the enum-backed ones return
        /// ToString of the enum value and the numeric ones are cast to the interface types.
        /// </summary>
        public string xn9_Category {
            get { return m_Category; }
        }

        public string xn0_Name {
            get { return m_sName; }
        }

        public string xn7_ID {
            get { return m_UniqueName; }
        }

        public short xnD_LowerTransmission {
            get { return m_TransmLow; }
        }

        public float xnA_CoverSlipThicknessMax {
            get { return m_CoverSlipMax; }
        }

        public string xn5_Contrast {
            get { return m_ContrastMethod.ToString(); }
        }

        public short xnC_UpperTransmission {
            get { return m_TransmHigh; }
        }

        public float xn3_Aperture {
            get { return (float)m_Aperture; }
        }

        public float xn2_Magnification {
            get { return (float)m_Magnification; }
        }

        public float xnB_CoverSlipThicknessMin {
            get { return m_CoverSlipMin; }
        }

        public string xn4_Immersion {
            get { return m_ImmersionType.ToString(); }
        }

        public ushort xn6_WorkingDistance {
            get { return (ushort)m_WorkingDistance; }
        }

        public string xn8_Features {
            get { return m_Features.ToString(); }
        }

        public string xn1_OrderID {
            get { return m_OrderNumber; }
        }

        /// <summary>
        /// 0 or 100 when no descriptor supplied a value, depending on the constructor used.
        /// </summary>
        public byte x8n_DICPrism {
            get { return this.m_TLDicPrismType; }
        }


        #endregion
    }
}
