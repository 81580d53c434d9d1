/*
 * Builds the About panel once, in its constructor, as a vertical stack of three text lines: the
 * running tool's name, the entry assembly's version placed into TS.aboutVersion, and a licence
 * line. The shown code never rebuilds it, so a later licence change appears only in a new panel.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ToolboxCommon.License;
using TS = ToolboxCommon.Properties.Strings;

namespace ToolboxCommon
{
    /// <summary>The About panel: the tool's name, its version and the state of the licence.</summary>
    public class AboutPanel : UserControl
    {
        public AboutPanel()
        {
            var license = LicenseManager.License;
            // With no entry assembly this is null, and string.Format writes it as empty text.
            var version = Assembly.GetEntryAssembly()?.GetName().Version;
            var panel = new StackPanel { Margin = new Thickness(20), MinWidth = 260 };
            panel.Children.Add(new TextBlock { Text = Utils.getCurrentToolName(), FontSize = 20, FontWeight = FontWeights.SemiBold });
            panel.Children.Add(new TextBlock { Text = string.Format(TS.aboutVersion, version), Margin = new Thickness(0, 6, 0, 0) });
            // A valid licence wins; otherwise an unexpired trial shows the trial text, and
            // anything else (an expired trial or no licence) shows licenseNone.
            panel.Children.Add(new TextBlock
            {
                Text = license.IsValid() ? TS.licenseActive : license.IsTrial && !license.IsTrialExpired() ? TS.licenseTrial : TS.licenseNone,
                Margin = new Thickness(0, 6, 0, 0),
                TextWrapping = TextWrapping.Wrap,
            });
            Content = panel;
        }
    }
}
