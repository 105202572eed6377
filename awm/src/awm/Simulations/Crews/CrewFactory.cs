/*
 * Chooses the crew model for a vehicle and a loader setting. Loaders.Zwei yields a
 * DoubleLoaderCrew whose time factor depends on whether the vehicle has a divided collector. Every
 * other Loaders value yields a SingleLoaderCrew. Both factors are fixed at construction and apply
 * to every crew this factory creates.
 */
using zalnetec.awm.Vehicles;

namespace zalnetec.awm.Simulations.Crews
{
    public class CrewFactory
    {
        private double savingRateWithDivider;
        private double savingRateWithoutDivider;

        public CrewFactory(double savingRateWithDivider, double savingRateWithoutDivider)
        {
            this.savingRateWithDivider = savingRateWithDivider;
            this.savingRateWithoutDivider = savingRateWithoutDivider;
        }

        public Crew CreateCrew(Vehicle vehicle, Loaders loaders)
        {
            if (loaders == Loaders.Zwei)
            {
                double savingRate = 1;
                // With Zwei, the vehicle's HasDividedCollector alone decides which of the two
                // factors is used; the initial 1 is always replaced.
                if (vehicle.HasDividedCollector)
                {
                    savingRate = savingRateWithDivider;
                }
                else
                {
                    savingRate = savingRateWithoutDivider;
                }
                return new DoubleLoaderCrew(savingRate);
            }
            else
            {
                return new SingleLoaderCrew();
            }
        }
    }
}
