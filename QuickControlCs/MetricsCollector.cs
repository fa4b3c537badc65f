/*
 * Records usage events through a metrics agent that is created on first use and shared by all
 * calls. A static flag set by EnableMetrics and DisableMetrics is copied onto the agent each time
 * it is fetched. LogMetric maps each event type to a fixed component and activity pair.
 */
using System.Windows;
using System.Windows.Controls;
using Evritra.TVT.CustomerFeedbackSDK;

namespace QuickControlCs
{
    public class MetricsCollector
    {
        public enum MetricType
        {
            NfcConnection,
            ManualConnection,
            ApplicationName
        }
        private static OmnitureMetricCollectionAgent mMetricsAgent;
        private static bool mEnableMetrics;
        private static OmnitureMetricCollectionAgent MetricsAgent
        {
            get
            {
                if (mMetricsAgent == null)
                {
                    mMetricsAgent = new OmnitureMetricCollectionAgent("QuickControl", "1.0.0.0",
                        null, "Think", "ThinkPad", "Rounge-2", "US", "en");

                }
                // The flag is applied at every access, so a toggle takes effect at the next
                // LogMetric call even after the agent exists; because the flag starts false,
                // collection stays off until EnableMetrics runs.
                if (mMetricsAgent.DataCollectionAllowed != mEnableMetrics)
                {
                    mMetricsAgent.DataCollectionAllowed = mEnableMetrics;
                }
                return mMetricsAgent;
            }
        }
        
        public static void EnableMetrics()
        {
            mEnableMetrics = true;
        }

        public static void DisableMetrics()
        {
            mEnableMetrics = false;
        }

        public static void LogMetric(MetricType type)
        {
            // Passing an empty string gives the ApplicationName case the component "Application
            // Selector ()".
            LogMetric(type, "");
        }
		
		public static void LogMetric(MetricType type, string msg)
        {
            switch (type)
            {
                case MetricType.ManualConnection:
                    MetricsAgent.LogComponentActivity("QuickControl", "Mobile Device", "Manually connected");
                    break;
                case MetricType.NfcConnection:
                    MetricsAgent.LogComponentActivity("QuickControl", "Mobile Device", "NFC tapped");
                    break;
                case MetricType.ApplicationName:
                    {
                        // The message is placed inside the component name, so a msg of "Mail" is
                        // logged under "Application Selector (Mail)".
                        MetricsAgent.LogComponentActivity("QuickControl", "Application Selector (" + msg + ")", "Application");
                    }
                    break;
                // Any other value logs nothing.
                default:
                    break;
            }
        }
    } 
}
