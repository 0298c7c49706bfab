namespace ZENLELIO.MTB.MicControl
{
    using System;
    using System.Windows.Forms;
    using System.Collections;
    using System.Xml;
    using ZENLELIO.MTB.Api;
    using System.Globalization;
    using System.Reflection;
    using ZENLELIO.MTB.MicControl;
    /// <summary>
    /// Holds the scales of one device axis keyed by unit name; SortedList keeps them ordered by
    /// key, so index order is key order, not the order of the XML.
    /// </summary>
    public class MTBScales : SortedList
    {
        public MTBScales()
            : base()
        {
        }
        public MTBScale this[object unit]
        {
            get
            {
                // A missing unit raises a DataNotFound MTBException carrying the unit, instead of
                // returning null as the base indexer would.
                if (!ContainsKey(unit))
                    throw new MTBException(MTBResource.Instance.GetResString("errUnitNotAvailable"), MTBExceptionCode.DataNotFound, unit);

                return (MTBScale)(base[unit]);
            }
            set
            {
                base[unit] = value;
            }
        }
        /// <summary>
        /// <para>Indexer of the MTBScales class.</para>
        /// </summary>
        /// <param name="index">A integer value specifying the requested scale.</param>
        /// <returns>Returns the scale at the given index.</returns>
        public MTBScale GetByIndex(int index)
        {
            return (MTBScale)base.GetByIndex(index);
        }
        /// <summary>
        /// <para>Compares the two values.</para>
        /// </summary>
        /// <param name="left">Left scale to be compared.</param>
        /// <param name="right">Right scale to be compared.</param>
        /// <returns>True if the scales are identical, false otherwise.</returns>
        public static bool operator ==(MTBScales left, MTBScales right)
        {
            // Two null references compare equal; a null left with a non-null right does not, and a
            // non-null left defers to Equals.
            if (object.Equals(left, null))
            {
                if (object.Equals(right, null))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return left.Equals((object)right);
        }
        /// <summary>
        /// <para>Compares the two values.</para>
        /// </summary>
        /// <param name="left">Left scale to be compared.</param>
        /// <param name="right">Right scale to be compared.</param>
        /// <returns>False if the scales are identical, true otherwise.</returns>
        public static bool operator !=(MTBScales left, MTBScales right)
        {
            if (object.Equals(left, null))
            {
                if (object.Equals(right, null))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            return !left.Equals((object)right);
        }
        /// <summary>
        /// <para>
        /// Compares this instance with a specified Object and indicates whether
        /// they are equal.
        /// </para>
        /// </summary>
        /// <param name="obj">
        /// Object to compare with the current instance.
        /// </param>
        /// <returns>
        /// <para>
        /// TrueB if the current instance and
        /// value are both actual <see cref="MTBScales"/> instances with the same value,
        /// otherwise FalseB.
        /// </para>
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // Compares by position; since both lists are sorted by key, equal sets of scales line
            // up index by index.
            MTBScales sc = (MTBScales)obj;

            if (this.Count != sc.Count)
                return false;

            for (int i = 0; i < this.Count; i++)
                if (!(this.GetByIndex(i).Equals(sc.GetByIndex(i))))
                    return false;

            return true;
        }
        /// <summary>
        /// <para>Gets the hash code of the <see cref="MTBScales"/> instance.</para>
        /// </summary>
        /// <returns>An integer value specifying the hash code of the current instance.</returns>
        public override int GetHashCode()
        {
            // Starts from the base object hash, so two instances that Equals reports as equal can
            // still hash differently.
            int hashCode = base.GetHashCode();
            for (int i = 0; i < this.Count; i++)
                hashCode = hashCode ^ this.GetByIndex(i).GetHashCode();
            return hashCode;
        }
        /// <summary>
        /// Loads scales without inverting the mapping.
        /// </summary>
        public void InitFromXML(XmlNode node, ref string defaultUnit)
        {
            InitFromXML(node, ref defaultUnit, false);
        }
        /// <summary>
        /// Reads the ADRange bounds once and applies them to every ScaledRange; defaultUnit is set
        /// to the first unit found only if it is empty on entry.
        /// </summary>
        public void InitFromXML(XmlNode node, ref string defaultUnit, bool invert)
        {
            XmlNode adRange = node["ADRange"];

            string strVal = adRange.Attributes["Min"].InnerXml;
            int ADmin = int.Parse(strVal);

            strVal = adRange.Attributes["Max"].InnerXml;
            int ADmax = int.Parse(strVal);

            // Without a RangeChangeAllowed attribute, range changes are allowed.
            bool rangeChangeAllowed = true;
            if (adRange.Attributes["RangeChangeAllowed"] != null)
                rangeChangeAllowed = bool.Parse(adRange.Attributes["RangeChangeAllowed"].InnerXml);

            // Get definitions for all range descriptions
            foreach (XmlNode rDef in node.SelectNodes("ScaledRange"))
            {
                string strUnit = rDef.Attributes["Unit"].InnerXml;

                // Only the first ScaledRange fills an empty defaultUnit; later ranges leave it
                // alone.
                if (defaultUnit.Length == 0)
                    defaultUnit = strUnit;

                MTBScale scaleDef = new MTBScale(strUnit,rangeChangeAllowed);

                string customScaleName = MTBTool.GetStringAttribute(rDef.Attributes, "Class", "");

                // The Class attribute takes precedence over Min/Max and Slope/Offset; the named
                // type is loaded with the entry assembly's version and must derive from
                // MTBCustomScale.
                if (customScaleName.Length > 0)
                {
                    string createString = string.Format("ZENLELIO.MTB.MicControl.{0}, Version={1}, Culture=neutral, PublicKeyToken=39820acb30580488", customScaleName, Assembly.GetEntryAssembly().GetName().Version);
                    // Type.GetType with throwOnError true throws if the type cannot be found, so a
                    // wrong class name aborts the whole load.
                    MTBCustomScale customScale = (MTBCustomScale)Activator.CreateInstance(Type.GetType(createString, true), null);

                    if (customScale != null)
                    {
                        customScale.InitFromXML(adRange, rDef, invert);

                        scaleDef.CustomScale = customScale;
                    }
                }
                else if (rDef.Attributes["Min"] != null)
                {
                    strVal = rDef.Attributes["Max"].InnerXml;
                    double scaleMin = double.Parse(rDef.Attributes["Min"].InnerXml, CultureInfo.InvariantCulture);
                    double scaleMax = double.Parse(strVal, CultureInfo.InvariantCulture);

                    if (rDef.HasChildNodes)
                    {
                        // Two extra slots hold the AD range ends. For example, three samples with
                        // ADRange 0..4095 give five columns: 0, the three samples, 4095.
                        int sampleCount = rDef.SelectNodes("Sample").Count + 2;

                        double[,] table = new double[2, sampleCount];

                        table[0, 0] = ADmin;
                        table[1, 0] = scaleMin;

                        table[0, sampleCount - 1] = ADmax;
                        table[1, sampleCount - 1] = scaleMax;

                        // Convert all samples to two dimensional array
                        int i = 1;
                        // Samples fill columns 1 onward in XML order, so they should be listed
                        // between ADmin and ADmax in ascending AD order.
                        foreach (XmlNode sample in rDef.SelectNodes("Sample"))
                        {
                            strVal = sample.Attributes["AD"].InnerXml;
                            table[0, i] = double.Parse(strVal, CultureInfo.InvariantCulture);

                            strVal = sample.Attributes["Scaled"].InnerXml;
                            table[1, i] = double.Parse(strVal, CultureInfo.InvariantCulture);

                            i++;
                        }

                        scaleDef.SetScaleTable(table);
                    }
                    else
                    {
                        // Without samples the mapping is linear from ADmin..ADmax onto Min..Max,
                        // reversed when invert is set.
                        scaleDef.SetScale(ADmin, ADmax, scaleMin, scaleMax, invert);
                    }
                }
                else
                {
                    // A range with neither Class, Min nor Slope is still added, with no conversion
                    // set beyond the unit.
                    if (rDef.Attributes["Slope"] != null)
                    {
                        string strLin = rDef.Attributes["Slope"].InnerXml;
                        string strOff = rDef.Attributes["Offset"].InnerXml;

                        double scaleLin = double.Parse(strLin, CultureInfo.InvariantCulture);
                        double scaleOff = double.Parse(strOff, CultureInfo.InvariantCulture);

                        scaleDef.SetSlopeOffset(ADmin, ADmax, scaleLin, scaleOff);
                    }
                }

                // Add throws if two ScaledRange entries share a unit.
                this.Add(strUnit, scaleDef);
            }
        }
    }
}
