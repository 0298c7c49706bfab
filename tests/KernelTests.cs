/*
 * Checks how the shared MTBResource instance handles culture. Setting "de-DE" marks the culture as
 * set and keeps only the two-letter language "de". A key with a different first-letter case gives
 * the same text, and an unknown key comes back unchanged. ResetCultureInfo falls back to the
 * current UI language.
 */
using System.Globalization;
using Xunit;
using ZENLELIO.MTB.MicControl;

namespace MTB.Tests
{
    public class KernelTests
    {
        [Fact]
        public void ResourceGivesTheTextOfAKeyInTheClientsCulture()
        {
            MTBResource resource = MTBResource.Instance;
            resource.CultureInfoString = "de-DE";
            Assert.True(resource.CultureIsSet);
            Assert.Equal("de", resource.CultureInfoString);

            string text = resource.GetResString("errXMLNodeNotFound");
            // A text that differs from the key shows that a German entry was found, because an
            // unknown key is echoed back as it is.
            Assert.NotEqual("errXMLNodeNotFound", text);
            Assert.Equal(text, resource.GetResString("ErrXMLNodeNotFound"));
            Assert.Equal("noSuchKey", resource.GetResString("noSuchKey"));

            resource.ResetCultureInfo();
            Assert.False(resource.CultureIsSet);
            Assert.Equal(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, resource.CultureInfoString);
        }
    }
}
