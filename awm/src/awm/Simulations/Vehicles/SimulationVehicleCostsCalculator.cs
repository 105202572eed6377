/*
 * Computes the hourly cost of a vehicle with its crew: vehicle rate plus driver rate plus the
 * loader rate multiplied by the numeric value of the Loaders enum.
 */
using zalnetec.awm.Simulations.Crews;
using zalnetec.awm.Vehicles;

namespace zalnetec.awm.Simulations.Vehicles
{
    public class SimulationVehicleCostsCalculator
    {
        public double GetCosts(Vehicle vehicle, Loaders loaders)
        {
            return vehicle.CostsVehiclePerHour + vehicle.CostsDriverPerHour + (int)loaders * vehicle.CostsLoaderPerHour;
        }
    }
}
