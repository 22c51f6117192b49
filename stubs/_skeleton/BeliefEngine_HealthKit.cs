// Skeleton generated from shared/surface.md; replaced by working stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Purchasing.Extension;
namespace BeliefEngine.HealthKit
{
using UnityEngine;
public enum HKDataType
{
    HKQuantityTypeIdentifierActiveEnergyBurned = 11,
}
public class HealthStore : global::UnityEngine.MonoBehaviour
{
    public static HealthStore Instance { get; set; }
    public HKAuthorizationStatus AuthorizationStatusForType(HKDataType dataType) => throw null;
    public void Authorize(HealthKitDataTypes types, AuthorizationHandler handler) { }
    public void ReadQuantitySamples(HKDataType dataType, DateTimeOffset startDate, DateTimeOffset endDate, ReceivedQuantitySamples handler) { }
}
public class HealthKitDataTypes : global::UnityEngine.MonoBehaviour
{
}
public class Quantity
{
    public double doubleValue;
}
public class Sample
{
}
public class QuantitySample : global::BeliefEngine.HealthKit.Sample
{
    public Quantity quantity;
}
public class CategorySample : global::BeliefEngine.HealthKit.Sample
{
}
public class CorrelationSample : global::BeliefEngine.HealthKit.Sample
{
}
public class WorkoutSample : global::BeliefEngine.HealthKit.Sample
{
}
public class PedometerData
{
}
public class Characteristic
{
}
public class Error
{
}
}
