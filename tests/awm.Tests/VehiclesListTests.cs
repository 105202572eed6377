using System;
using System.IO;
using Xunit;
using zalnetec.awm.Vehicles;

namespace awm.Tests
{
    public class VehiclesListTests
    {
        /// <summary>VehicleManagementXUI exports the selected vehicles with VehicleSerializer.Write and imports a file with Read.</summary>
        [Theory]
        [InlineData(".xlsx")]
        [InlineData(".csv")]
        public void AnExportedVehicleListImportsAgain(string extension)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            var vehicle = new Vehicle { Name = "LKW; \"Süd\"", Plate = "W-123 AB", BodyType = CollectorType.Seitenlader, Euroclass = Euroclass.Get(EuroclassName.Euro6), Filter = true, EmptyWeight = 12000, FirstCompartment = 3.5 };
            try
            {
                new VehicleSerializer().Write(file, new[] { vehicle, new Vehicle { Name = "Leer" } });

                var read = new VehicleSerializer().Read(file);

                Assert.Equal(2, read.Count);
                var v = read[0];
                Assert.Equal(("LKW; \"Süd\"", "W-123 AB", CollectorType.Seitenlader, EuroclassName.Euro6, true, 12000, 3.5), (v.Name, v.Plate, v.BodyType, v.Euroclass.Name, v.Filter, v.EmptyWeight, v.FirstCompartment));
                Assert.Equal(("Leer", "", EuroclassName.EEV), (read[1].Name, read[1].Plate, read[1].Euroclass.Name));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void OtherFileTypesAreRefused()
        {
            Assert.Throws<NotSupportedException>(() => new VehicleSerializer().Read("Fahrzeugliste.xls"));
            Assert.Throws<NotSupportedException>(() => new VehicleSerializer().Write("Fahrzeugliste.xls", new Vehicle[0]));
        }
    }
}
