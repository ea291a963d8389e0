/*
 * Registers the SciChart runtime licence key and licence contract in the application constructor.
 * This runs before any window or chart surface is created.
 */
using SciChart.Charting.Visuals;
using System.Windows;

namespace AC30Scope
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // The surface key is set first. The licence contract XML then goes to the core
            // credentials store.
            SciChartSurface.SetRuntimeLicenseKey("YOUR_SCICHART_RUNTIME_LICENSE_KEY");

     
        Abt.Licensing.Core.Credentials.SetRuntimeLicenseKey(@"<LicenseContract>
                  <Customer>Example Licensee Ltd</Customer>
                  <OrderId>ORDER-ID-PLACEHOLDER</OrderId>
                  <LicenseCount>1</LicenseCount>
                  <IsTrialLicense>false</IsTrialLicense>
                  <SupportExpires>08/09/2023 00:00:00</SupportExpires>
                  <ProductCode>SC-WPF-SDK-PRO</ProductCode>
                  <KeyCode>YOUR_SCICHART_KEY_CODE</KeyCode>
                  </LicenseContract>");

        }
    }
}
