/*
 * Checks that the skin helper maps a theme key to resource paths inside its own assembly, matches
 * keys case-sensitively, and gives empty results for unknown or null keys.
 */
using Syncfusion.Themes.IndigoTheme.WPF;
using Xunit;

namespace CalleNo.Tests
{
    public class ThemeTests
    {
        [Fact]
        public void KeyGivesPackUrisOfThisAssemblyAndOtherKeysGiveNothing()
        {
            IndigoThemeSkinHelper helper = new IndigoThemeSkinHelper();

            Assert.Equal(new[] { "/Syncfusion.Themes.IndigoTheme.WPF;component/Common/Brushes.xaml" }, helper.GetDictionaries("Brushes", ""));
            var controls = helper.GetDictionaries("MSControls", "");
            Assert.Contains("/Syncfusion.Themes.IndigoTheme.WPF;component/MSControl/ListBox.xaml", controls);
            Assert.All(controls, uri => Assert.StartsWith("/Syncfusion.Themes.IndigoTheme.WPF;component/", uri));
            // The differently spelled GetDictonaries must return the same list.
            Assert.Equal(controls, helper.GetDictonaries("MSControls", ""));
            Assert.Empty(helper.GetDictionaries("mscontrols", ""));
            Assert.Empty(helper.GetDictionaries(null, ""));

            // Emptying the returned list must not change what later calls return.
            controls.Clear();
            Assert.NotEmpty(helper.GetDictionaries("MSControls", ""));
        }
    }
}
