using System;
using System.IO;
using NativeInterop;
using Xunit;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internationalization;
using Zennetia.SyraLor.Navigation;
using Zennetia.SyraLor.Navigation.Announcements;

namespace Zennetia.SyraLor.Tests
{
    public class NavigationTests
    {
        // Data/de-AT/lang.xml: the smallest announcement bundle (the bundle format has no writer).
        static readonly string LangsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        [Fact]
        public void AnnouncerFindsTheCultureButCannotPlayWithoutTheEngineSoundHelper()
        {
            var cultures = XmlWaveAnnouncer.GetAvailableCultures(LangsPath);
            Assert.Equal("Deutsch (Österreich)", cultures["de-AT"]);

            Exception e = Record.Exception(() => new XmlWaveAnnouncer(LangsPath, "de-AT", false));
            Assert.IsType<TypeInitializationException>(e);
        }

        [Fact]
        public void InstructionIsAnnouncedWithItsDistanceOnlyWhenTheDistanceIsAnnounceable()
        {
            var bundle = new DirectoryMessagesBundle(LangsPath, "lang.xml", "de-AT", false);
            var set = new BundleAnnouncementSet { Messages = bundle };
            Instruction turn = set.CreateInstruction();
            turn.type = InstructionKind.Turn;
            turn.units = UnitSystem.Metric;

            turn.dist = 200;
            Assert.Equal("In 200 Metern abbiegen", turn.InstructionString.ToString().Trim());
            turn.dist = 4;
            Assert.Equal("abbiegen", turn.InstructionString.ToString().Trim());
            Assert.Equal("bell.wav", set.GetPrefixText().ToString());
            Assert.Throws<TextDirectionsNotSupportedException>(() => bundle.GetString("Directions", "gb_turn_instruction"));
        }

        [Fact]
        public void FirstMatchingNameOfAListIsAnnounced()
        {
            var bundle = new DirectoryMessagesBundle(LangsPath, "lang.xml", "de-AT", false);

            Assert.Equal("Abbiegen in die Kärntner Straße", bundle.GetString("Strings", "gb_first_street", new[] { "B1", "Kärntner Straße", "Ring" }));
        }

        [Fact]
        public void SimulatedGpsStartsANewPathAtItsFirstPoint()
        {
            LatLon stephansplatz = new LatLon(48.2085, 16.3731), karlsplatz = new LatLon(48.2003, 16.3699), schwedenplatz = new LatLon(48.2117, 16.3779);
            // 10 m/s everywhere, so no road speed is looked up; stepped by hand, following navigation.
            using (var gps = new SimulatedGps(stephansplatz, (location, heading) => 10))
            {
                gps.Mode = SimulationMode.FollowNavigation;
                gps.BeginNavigation(new[] { stephansplatz, karlsplatz });
                gps.Step(TimeSpan.FromSeconds(30));
                gps.EndNavigation();

                gps.BeginNavigation(new[] { schwedenplatz, karlsplatz });
                Assert.True(gps.Position.location.DistanceTo(schwedenplatz, DistanceUnit.METERS) < 1);
            }
        }
    }
}
