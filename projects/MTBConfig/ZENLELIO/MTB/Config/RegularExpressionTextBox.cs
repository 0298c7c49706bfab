/*
 * A TextBox that blocks leaving the field until its whole text matches RegularExpression,
 * optionally showing ErrorMessage through ErrorMessageBox.
 */
using System;
using System.Windows.Forms;

namespace ZENLELIO.MTB.Config
{
   public class RegularExpressionTextbox : TextBox
   {
      private string m_RegularExpression = null;
      private string m_ErrorMessage = null;
      [System.ComponentModel.Description("The Regular Expression used to validate the contents of this TextBox")]
      public string RegularExpression
      {
         get { return m_RegularExpression; }
         set { m_RegularExpression = value; }
      }
      [System.ComponentModel.Description("The error message shown, when thevalidation fails. If empty string, no error message is shown.")]
      [System.ComponentModel.Localizable(true)]
      public string ErrorMessage
      {
         get { return m_ErrorMessage; }
         set { m_ErrorMessage = value; }
      }
      /// <summary>
      /// Builds the Regex on each call and accepts only a match that covers the whole text. For
      /// example, pattern "[0-9]+" on "12a" matches "12" at index 0 with length 2, not 3, so it
      /// returns false. A null or invalid pattern makes the Regex constructor throw an
      /// ArgumentException, which is turned into false.
      /// </summary>
      private bool IsValid(string Contents)
      {
         try
         {
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(RegularExpression);
            System.Text.RegularExpressions.Match m = r.Match(Contents);
            if ((m.Success == true) && (m.Index == 0) && (m.Length == Contents.Length))
               return true;
            else
               return false;
         }
         catch (System.ArgumentException)
         {
            return false;
         }
      }
      public bool Valid
      {
         get
         {
            return IsValid(this.Text);
         }
      }

      /// <summary>
      /// Setting e.Cancel keeps focus in the box. The message is shown only when ErrorMessage is
      /// non-null and non-empty.
      /// </summary>
      protected override void OnValidating(System.ComponentModel.CancelEventArgs e)
      {
         if (this.Valid == false)
         {
            if (ErrorMessage!=null && ErrorMessage.Length>0)
               ErrorMessageBox.Show(new Exception( ErrorMessage ));
            e.Cancel = true;
         }
         base.OnValidating(e);
      }
   }
}
