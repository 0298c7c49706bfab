/*
 * Groups the magnification and aperture factors of an optical path in one value type, with Default
 * supplying a neutral starting set.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public struct MagnificationParameters
    {
        public double TotalMagnification;
        public double TotalAperture;
        public double ObjectiveNumericalAperture;
        public double ObjectiveMagnification;
        public double OptovarMagnification;
        public double TubelensMagnification;
        public double ZoomMagnification;
        public double[] ZoomCoefficients;

        /// <summary>
        /// Unlike default(MagnificationParameters), which zeroes every field, this sets each
        /// magnification to 1.0 so any product of them is 1.0, both apertures to -1.0, which no
        /// real numerical aperture takes, and ZoomCoefficients to null.
        /// </summary>
        public static MagnificationParameters Default()
        {
            MagnificationParameters magnificationParameters;
            magnificationParameters.TotalMagnification = 1.0;
            magnificationParameters.TotalAperture = -1.0;
            magnificationParameters.ObjectiveNumericalAperture = -1.0;
            magnificationParameters.ObjectiveMagnification = 1.0;
            magnificationParameters.OptovarMagnification = 1.0;
            magnificationParameters.TubelensMagnification = 1.0;
            magnificationParameters.ZoomMagnification = 1.0;
            magnificationParameters.ZoomCoefficients = null;
            return magnificationParameters;
        }
    }
}
