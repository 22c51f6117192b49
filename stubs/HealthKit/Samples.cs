// Stand-in for the BeliefEngine.HealthKit data classes: HKDataType, samples and their quantities,
// and the other result types the plug-in's delegates name.
namespace BeliefEngine.HealthKit
{
    public enum HKDataType
    {
        HKQuantityTypeIdentifierActiveEnergyBurned = 11,
    }

    public class Quantity
    {
        public double doubleValue;
    }

    public class Sample
    {
    }

    public class QuantitySample : Sample
    {
        public Quantity quantity;

        public QuantitySample(double value)
        {
            quantity = new Quantity { doubleValue = value };
        }
    }

    public class CategorySample : Sample
    {
    }

    public class CorrelationSample : Sample
    {
    }

    public class WorkoutSample : Sample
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
