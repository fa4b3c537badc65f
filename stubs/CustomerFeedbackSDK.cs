// Stand-in for Evritra.TVT.CustomerFeedbackSDK (the Omniture analytics service, which cannot be reached from here):
// the agent keeps the activities it would send, and only while data collection is allowed.
using System;
using System.Collections.Generic;

namespace Evritra.TVT.CustomerFeedbackSDK
{
    public class OmnitureMetricCollectionAgent
    {
        /// <summary>What has reached the analytics service: (component, sub-component, activity).</summary>
        public static readonly List<Tuple<string, string, string>> Sent = new List<Tuple<string, string, string>>();

        public OmnitureMetricCollectionAgent(string applicationName, string applicationVersion, string applicationGuid,
            string brand, string family, string model, string country, string language)
        {
        }

        public bool DataCollectionAllowed { get; set; }

        public void LogComponentActivity(string component, string subComponent, string activity)
        {
            if (DataCollectionAllowed)
                lock (Sent) Sent.Add(Tuple.Create(component, subComponent, activity));
        }
    }
}
