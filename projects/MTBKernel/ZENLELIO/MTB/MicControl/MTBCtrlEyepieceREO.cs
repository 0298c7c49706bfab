using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlEyepieceREO : MTBCtrlEyepiece
  {

    public MTBCtrlEyepieceREO(MTBCtrlDevice device) : base(device) {}

    // Gesamtvergrößerung neu bestimmen
    public override void UpdateTotalMagnification(MagnificationParameters magnParams)
    {
      // die neue Total-Magnification ermitteln
      double totalMagn = magnParams.TotalMagnification * m_Magnification;

      // feuere das Event und speichere den Wert
      OnMTBTotalMagnificationChanged(totalMagn);
      // Example: a train factor of 10 with a 10x eyepiece gives 100.
      m_MagnificationParameters.TotalMagnification = totalMagn;

      // Field of view is the eyepiece field divided by the train factor without the eyepiece; a
      // zero factor gives infinity.
      double totalFov = m_FieldOfView/magnParams.TotalMagnification;

      // feuere das Event und speichere den Wert
      OnMTBTotalFieldOfViewChanged(totalFov);
      m_TotalFieldOfView = totalFov;

      // Tiefenschärfe berechnen

      double depthOfField = 0.0;

      // Without zoom coefficients the depth of field stays 0.
      double fullZoomMagn = 1.0;

      if (magnParams.ZoomCoefficients != null)
      {
        // double.MinValue in the first coefficient marks that the polynomial is unused; then
        // coefficient 1 alone is taken as the magnification.
        if (magnParams.ZoomCoefficients[0]!=double.MinValue)
        {
          // Cubic in zoom magnification z, Horner form: c0 + c1·z - c2·z² + c3·z³.
          fullZoomMagn = magnParams.ZoomCoefficients[0] + magnParams.ZoomMagnification * (magnParams.ZoomCoefficients[1] - magnParams.ZoomMagnification * (magnParams.ZoomCoefficients[2] - magnParams.ZoomMagnification * magnParams.ZoomCoefficients[3]));
          double fzObjMagn = fullZoomMagn * magnParams.ObjectiveMagnification;
          // Example: zoom 2 and objective 5 give 10, so depth is 3494/100 = 34.94.
          depthOfField = 3494/(fzObjMagn * fzObjMagn);
        
        }
        else {
          depthOfField = 0.546/(magnParams.ZoomCoefficients[1] * magnParams.ZoomCoefficients[1]);
        }
      }

      // feuere das Event und speichere den Wert
      OnMTBDepthOfFieldChanged(depthOfField);
      m_DepthOfField = depthOfField; 

    } // UpdateTotalMagnification

  } // MTBCtrlEyepieceREO

} // ZENLELIO.MTB.MicControl
