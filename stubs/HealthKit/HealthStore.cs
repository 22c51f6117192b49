// Stand-in for BeliefEngine.HealthKit.HealthStore, the Health app plug-in's entry point: access is
// granted when asked for, and samples come from the user through StandIn.Device.
using System;
using System.Collections.Generic;
using System.Globalization;
using StandIn;
using UnityEngine;

namespace BeliefEngine.HealthKit
{
    public class HealthStore : MonoBehaviour
    {
        /// <summary>The live HealthStore in the scene.</summary>
        public static HealthStore Instance { get; private set; }

        bool m_authorized;

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        /// <summary>NotDetermined until Authorize has been called, then SharingAuthorized.</summary>
        public HKAuthorizationStatus AuthorizationStatusForType(HKDataType dataType)
        {
            return m_authorized ? HKAuthorizationStatus.SharingAuthorized : HKAuthorizationStatus.NotDetermined;
        }

        /// <summary>The user allows access.</summary>
        public void Authorize(HealthKitDataTypes types, AuthorizationHandler handler)
        {
            m_authorized = true;
            handler(true);
        }

        /// <summary>
        /// Asks the user for the samples: the answer is numbers separated by spaces, one sample
        /// each ("250 310.5"); an empty answer means none.
        /// </summary>
        public void ReadQuantitySamples(HKDataType dataType, DateTimeOffset startDate, DateTimeOffset endDate, ReceivedQuantitySamples handler)
        {
            string what = "health samples " + dataType + " " + startDate.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)
                + ".." + endDate.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            Device.Ask(what, answer =>
            {
                List<QuantitySample> samples = new List<QuantitySample>();
                foreach (string number in (answer ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    samples.Add(new QuantitySample(double.Parse(number, CultureInfo.InvariantCulture)));
                handler(samples);
            });
        }
    }

    /// <summary>The data types the app asks access to, set up in the scene.</summary>
    public class HealthKitDataTypes : MonoBehaviour
    {
    }
}
