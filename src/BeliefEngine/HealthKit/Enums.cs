/*
 * Declares the value sets used for health records (stand hours, sex, sleep, cervical mucus,
 * ovulation tests, menstrual flow, skin type, wheelchair use and workout events), along with the
 * callback delegates that hand back fetched samples, characteristics, quantities, pedometer data,
 * authorization outcomes and write results.
 */
namespace BeliefEngine.HealthKit
{
	public enum AppleStandHour
	{
		Stood = 0,
		Idle = 1
	}

	public enum BiologicalSex
	{
		NotSet = 0,
		Female = 1,
		Male = 2,
		Other = 3
	}

	/// <summary>
	/// Only SleepAnalysis has an explicit value; the rest count up by one from it, so
	/// SexualActivity is 6.
	/// </summary>
	public enum CategoryTypeIdentifier
	{
		SleepAnalysis = 0,
		AppleStandHour,
		CervicalMucusQuality,
		OvulationTestResult,
		MenstrualFlow,
		IntermenstrualBleeding,
		SexualActivity
	}

	/// <summary>
	/// Members start at 1, so a default zero value matches no named member here.
	/// </summary>
	public enum CervicalMucusQuality
	{
		Dry = 1,
		Sticky = 2,
		Creamy = 3,
		Watery = 4,
		EggWhite = 5
	}

	public enum FitzpatrickSkinType
	{
		FitzpatrickSkinTypeNotSet = 0,
		FitzpatrickSkinTypeI = 1,
		FitzpatrickSkinTypeII = 2,
		FitzpatrickSkinTypeIII = 3,
		FitzpatrickSkinTypeIV = 4,
		FitzpatrickSkinTypeV = 5,
		FitzpatrickSkinTypeVI = 6
	}

	/// <summary>
	/// Implicit numbering gives SharingDenied the value 1 and SharingAuthorized the value 2.
	/// </summary>
	public enum HKAuthorizationStatus
	{
		NotDetermined = 0,
		SharingDenied,
		SharingAuthorized
	}

	public enum MenstrualFlow
	{
		Unspecified = 0,
		Light = 1,
		Medium = 2,
		Heavy = 3
	}

	public enum OvulationTestResult
	{
		Negative = 1,
		Positive = 2,
		Indeterminate = 3
	}

	public enum QuantityType
	{
		cumulative = 0,
		discrete = 1
	}

	public enum SleepAnalysis
	{
		InBed = 0,
		Asleep = 1
	}

	public enum WheelchairUse
	{
		WheelchairUseNotSet = 0,
		WheelchairUseNo = 1,
		WheelchairUseYes = 2
	}

	public enum WorkoutEventType
	{
		Pause = 1,
		Resume = 2
	}

	public delegate void AuthorizationHandler(bool success);
	public delegate void ReceivedCategorySamples(System.Collections.Generic.List<CategorySample> samples);
	public delegate void ReceivedCharacteristic(Characteristic characteristic);
	public delegate void ReceivedCorrelationSamples(System.Collections.Generic.List<CorrelationSample> samples);
	public delegate void ReceivedPedometerData(System.Collections.Generic.List<PedometerData> data);
	public delegate void ReceivedQuantity(double num);
	public delegate void ReceivedQuantitySamples(System.Collections.Generic.List<QuantitySample> samples);
	public delegate void ReceivedWorkoutSamples(System.Collections.Generic.List<WorkoutSample> samples);
	/// <summary>
	/// Reports whether a write succeeded, together with an Error value.
	/// </summary>
	public delegate void WroteSample(bool success, Error error);
}
