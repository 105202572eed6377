/*
 * Turns one recorded Tracking into a TrackingAnalysisResult by running a fixed chain of
 * calculation steps that each fill part of the same result object. Execute checks the tracking,
 * creates the result, then runs the track-block, marker, co-driver, collection, weight, average,
 * vat-loading, emission, consumption, benchmark and per-hour steps in that order, reporting a
 * message and a progress value between them. Later steps read what earlier ones wrote (Distances
 * and Durations from the track blocks, Breaks from the markers, NrOfCollectionPoints from the
 * collection counts), so the order cannot be rearranged freely. On success the result is stored on
 * the tracking and passed to Finished; any exception instead ends the run through OnAborted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Transport;
using zalnetec.awm.Waste;
using zalnetec.awm.Analysis.Benchmarks;
using Zalnetec.Library.Data;
using zalnetec.awm.Validators;
using zalnetec.awm.Analysis.Trackings.Blocks;
using zalnetec.awm.Transport.Trackings.Markers;
using zalnetec.awm.Configuration;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste.Weighing;
using Zennetia.SyraLor;

namespace zalnetec.awm.Analysis.Trackings
{
  /// <summary>
  /// Holds the inputs of one analysis and the result of the latest Execute call; Result stays null
  /// until Execute has created a result, and after an aborted run it holds whatever the steps
  /// before the failure had filled in.
  /// </summary>
  public class TrackingAnalysis : Verbose
  {
    /// <summary>
    /// Assigned at the start of Execute, before any calculation step, so that
    /// CalculateCoDriverWorkTime can reach the same object through Result instead of a parameter.
    /// </summary>
    private TrackingAnalysisResult result;

    /// <summary>
    /// Only stores the arguments, without checks; Execute later reads Count on the consumption
    /// collection, so it must not be null for a run to reach Finished.
    /// </summary>
    public TrackingAnalysis(Tracking tracking, IEnumerable<TourLocation> tourLocations, IReadOnlyCollection<EnergyConsumption> energyConsumptionValues)
      : base(false)
    {
      this.Tracking = tracking;
      this.TourLocations = tourLocations;
      this.EnergyConsumptionValues = energyConsumptionValues;
    }

    /// <summary>
    /// Handed to TrackingMarker in CalculateMarkers, where it is available for placing breaks at
    /// tour locations.
    /// </summary>
    public IEnumerable<TourLocation> TourLocations { get; set; }

    /// <summary>
    /// Breaks, die nicht auf eine Lokation eingeordnet werden können, werden nicht in die Auswertung mit einbezogen
    /// </summary>
    public bool IgnoreBreaksWithoutDetectedLocation { get; set; }

    /// <summary>
    /// Raised only after every step has succeeded; an aborted run reports through OnAborted
    /// instead.
    /// </summary>
    public event DataEventHandler<TrackingAnalysisResult> Finished;

    /// <summary>
    /// The null check lets the analysis run without subscribers; the sender passed is this
    /// instance.
    /// </summary>
    protected void OnFinished(TrackingAnalysisResult protocol)
    {
      if (this.Finished != null)
        this.Finished((object) this, protocol);
    }

    public Tracking Tracking { get; private set; }

    public TrackingAnalysisResult Result => this.result;

    private IReadOnlyCollection<EnergyConsumption> EnergyConsumptionValues { get; set; }

    /// <summary>
    /// Runs the whole analysis synchronously; considerAltitude is only passed on to the block
    /// distance calculation, and no exception leaves this method.
    /// </summary>
    public void Execute(bool considerAltitude = false)
    {
      try
      {
        if (this.Tracking == null)
          throw new NullReferenceException("Es wurden keine Parameter übergeben");
        // This uses TrackingValidator; the class's own Validate method is not called here, so
        // callers wanting its checks must call it themselves.
        new TrackingValidator().Validate(this.Tracking);

        TrackingAnalysisResult protocol = new TrackingAnalysisResult();
        // The result is published before the steps run, so a step that fails leaves a partly
        // filled Result behind.
        this.result = protocol;
        this.result.Tracking = this.Tracking;
        this.result.Name = this.Tracking.Name;
        this.result.MinimumConnectionDistance = this.Tracking.MinimumConnectionLength;
        this.OnMessageAnnounced("Beginne mit der Protokollberechnung");
        this.OnMessageAnnounced("Berechne TrackBlocks");
        this.OnProgressChanged(20);
        this.CalculateTrackBlocks(this.Tracking, protocol, considerAltitude);
        this.OnMessageAnnounced("Berechne Marker");
        this.OnProgressChanged(30);
        this.CalculateMarkers(this.Tracking, protocol);
        // Must run after CalculateTrackBlocks and CalculateMarkers, because it writes into
        // Result.Durations and subtracts the breaks that CalculateMarkers stored in Result.Breaks.
        this.CalculateCoDriverWorkTime(this.IgnoreBreaksWithoutDetectedLocation);
        this.OnMessageAnnounced("Berechne Sammelpunkte und Containeranzahl");
        this.OnProgressChanged(40);
        this.CalculateCollections(this.Tracking, protocol);
        this.OnMessageAnnounced("Berechne Gewichtswerte");
        this.OnProgressChanged(50);
        this.CalculateWeightValues(this.Tracking, protocol);
        this.OnMessageAnnounced("Berechne Durchschnittswerte");
        this.OnProgressChanged(60);
        // Runs after CalculateCollections because the per-collection-point averages divide by
        // NrOfCollectionPoints set there.
        this.CalculateAverageValues(this.Tracking, protocol);
        this.OnMessageAnnounced("Berechne Behälterentladezeiten");
        this.OnProgressChanged(70);
        this.CalculateVatLoadingTimes(this.Tracking, protocol);
        this.OnProgressChanged(80);
        this.OnMessageAnnounced("Berechne Emissionen");
        // Distances were converted to kilometres in CalculateTrackBlocks, so the emission calls
        // receive the total in kilometres.
        double distance = protocol.Distances.Total;
        protocol.PM = Math.Round(DrivingSimulator.CalculateEmission(distance, this.Tracking.Vehicle.Consumption, this.Tracking.Vehicle.Euroclass, Emission.PM), 2);
        protocol.NO = Math.Round(DrivingSimulator.CalculateEmission(distance, this.Tracking.Vehicle.Consumption, this.Tracking.Vehicle.Euroclass, Emission.NO), 2);
        // The value calculated for Emission.CO2 is stored in the CO field; all three emissions are
        // rounded to two decimals.
        protocol.CO = Math.Round(DrivingSimulator.CalculateEmission(distance, this.Tracking.Vehicle.Consumption, this.Tracking.Vehicle.Euroclass, Emission.CO2), 2);

        // Consumption is only filled when a vehicle exists and at least one value was given; with
        // an empty collection both consumption fields keep their defaults.
        if ((this.Tracking.Vehicle != null && this.EnergyConsumptionValues.Count > 0))
        {
          this.OnProgressChanged(85);
          this.OnMessageAnnounced("Berechne Fahrzeugverbrauch");

          // The stored list is a new list sorted by Time, independent of the collection given to
          // the constructor.
          result.EnergyConsumptionValues = this.EnergyConsumptionValues.OrderBy(ec => ec.Time).ToList();
          // An electric euroclass puts the sum into EnergyConsumption, any other into
          // FuelConsumption, so exactly one of the two is set per run.
          if (this.Tracking.Vehicle.Euroclass.Name == EuroclassName.Elektrisch)
            result.EnergyConsumption = this.EnergyConsumptionValues.Sum(ec => ec.ConsumptionValue);
          else
            result.FuelConsumption = this.EnergyConsumptionValues.Sum(ec => ec.ConsumptionValue);
        }
        
        this.OnProgressChanged(90);
        this.OnMessageAnnounced("Berechne Benchmark");
        protocol.Benchmark = TrackingBenchmarker.Benchmark(this.Tracking, PrisatraLibraryConfiguration.Instance.Analysis.TrackingBenchmarkThreshold);
        this.OnProgressChanged(95);
        this.OnMessageAnnounced("Berechne Anzahl der Behälter pro Stunde");
        protocol.NrOfVatsPerHour = 0.0;
        // Only connection and collection time count as working time here. Example: NrOfVats 120,
        // Connection 0.5 h and Collection 3.5 h give 120 / 4 = 30 vats per hour; with no such time
        // both rates stay at their earlier values, NrOfVatsPerHour at 0.
        double durationInHours = protocol.Durations.Connection + protocol.Durations.Collection;
        if (durationInHours > 0.0)
        {
          protocol.NrOfVatsPerHour = protocol.NrOfVats / durationInHours;
          protocol.NrOfCollectionEventsPerHour = protocol.NrOfCollectionEvents / durationInHours;
        }
        // The tracking only receives the result after all steps succeeded, so a failed run leaves
        // its previous LatestAnalysis in place.
        this.Tracking.LatestAnalysis = protocol;

        this.OnProgressChanged(100);
        this.OnMessageAnnounced("Auswertung abgeschlossen");
        this.OnFinished(protocol);
      }
      catch (Exception ex)
      {
        // Validation failures and calculation errors alike end here; Finished is not raised and
        // nothing is rethrown.
        this.OnAborted(ex);
      }
    }

    /// <summary>
    /// berechnet die verschiedenen Distanzwerte ausgehend vom Geflecht
    /// </summary>
    /// <param name="tracking"></param>
    /// <param name="result"></param>
    private void CalculateTrackBlocks(Tracking tracking, TrackingAnalysisResult result, bool considerAltitude = false)
    {
      // Distances must be calculated before durations and both before the conversions, which read
      // the values stored on the blocks.
      TrackingBlockSet blockSet = TrackingBlockSet.From(tracking);
      blockSet.CalculateDistances(considerAltitude);
      blockSet.CalculateDurations();
      result.Distances = blockSet.ConvertToDistanceValues(DistanceUnit.Kilometres);
      result.Durations = blockSet.ConvertToDurationValues();

      // wenn letztes Element DUMP entspricht, dumpAtEnd ist true
      if (blockSet.Count >= 2)
      {
        // DumpAtEnd needs at least two blocks and is true when the last block is a dump, or a
        // return directly after a dump. Example: [..., Collection, Dump, Return] gives true, [...,
        // Dump, Collection, Return] gives false, and a single Dump block also gives false.
        if (blockSet[blockSet.Count - 1].Type == TrackingBlockType.Dump
            || (blockSet[blockSet.Count - 1].Type == TrackingBlockType.Return
                && blockSet[blockSet.Count - 2].Type == TrackingBlockType.Dump))
        {
          result.DumpAtEnd = true;
          return;
        }
      }
      result.DumpAtEnd = false;
    }

    /// <summary>
    /// berechnet die Marker für das Protokoll (Anfang = Abfahrt Depot, Info: "Erste Abfahrt", Ende Rückfahrt Depot, Info: "Letzte Ankunft" etc.)
    /// </summary>
    /// <param name="tracking"></param>
    /// <param name="result"></param>
    private void CalculateMarkers(Tracking tracking, TrackingAnalysisResult result)
    {
      TrackingMarker marker = new TrackingMarker();
      marker.TourLocations = TourLocations;
      // A MinimumConnectionLength or DumpZone of 0 on the tracking means the configured default is
      // used; the other three thresholds always come from the configuration. The returned list
      // becomes Result.Breaks.
      result.Breaks = marker.CalculateMarkers(tracking,
        tracking.MinimumConnectionLength == 0 ? PrisatraLibraryConfiguration.Instance.Analysis.MinConnectionLength : tracking.MinimumConnectionLength,
                                    tracking.DumpZone == 0 ? PrisatraLibraryConfiguration.Instance.Analysis.DumpArea : tracking.DumpZone,
                                   PrisatraLibraryConfiguration.Instance.Analysis.MinBreakTimeLeap,
                                   PrisatraLibraryConfiguration.Instance.Analysis.MaxBreakMovementRange,
                                   PrisatraLibraryConfiguration.Instance.Analysis.SearchRadiusBreakLocations);
    }

    private void CalculateCoDriverWorkTime(bool ignoreBreaksWithoutDetectedLocation)
    {
      // Takes the last co-driver exit waypoint in the recording. Work time runs from the first
      // waypoint of the tracking up to that exit.
      var lastCoDriverDone = this.Tracking.Where(x => x.Type == PointBaseType.BEIFAHRER_AUSSTIEG).LastOrDefault();
      // Without any co-driver exit waypoint both co-driver durations are left untouched; when one
      // exists the tracking is not empty, so First() has an element.
      if(lastCoDriverDone != null)
      {
        // Example: first waypoint at 06:00 and last exit at 14:00 give 8 h total; breaks starting
        // 09:00 and 13:45, each 30 min, are subtracted and one starting 15:00 is not, leaving 7 h
        // working.
        TimeSpan ts = lastCoDriverDone.Time - this.Tracking.First().Time;
        this.Result.Durations.CoDriverTotal = ts.TotalHours;
        foreach (var brak in this.Result.Breaks)
        {
          // With the flag set, breaks that have no detected location are not subtracted, so the
          // working time comes out longer.
          if (ignoreBreaksWithoutDetectedLocation && brak.Location == null)
            continue;

          // A break counts in full when it starts at or before the exit, even if it ends after it.
          if(brak.Start <= lastCoDriverDone.Time)
          {
            ts = ts.Subtract(brak.Duration);
          }
        }
        this.Result.Durations.CoDriverWorking = ts.TotalHours;
      }
    }

    /// <summary>
    /// Berechnet verschiedene Anzahlen für das Protokoll (z.B. NrOfCollectionPoints)
    /// </summary>
    /// <param name="tracking"></param>
    /// <param name="result"></param>
    private void CalculateCollections(Tracking tracking, TrackingAnalysisResult result)
    {
      // Dumps and collection points are counted as waypoints of the matching type, not from the
      // meta tag values read below.
      result.NrOfDumps = tracking.WithPointBaseType(PointBaseType.ENTLADESTELLE).Count;
      result.NrOfCollectionPoints = tracking.WithPointBaseTypes(PointBaseTypes.Collection).Count;
      result.NrOfBagCollections = 0;
      result.NrOf2WheelBinCollections = 0;
      result.NrOf4WheelBinCollections = 0;
      result.NrOfBigContainers = 0;

      // Container counts come from the meta values of tagged waypoints and are summed per kind.
      // Example: two BAG_COUNT waypoints with "3" and "5" give 8 bags; a value that does not parse
      // as an integer, such as an empty or null one, is skipped without error.
      foreach (TrackingWaypoint waypoint in tracking)
      {
        if (waypoint.MetaTag == MetaTag.BAG_COUNT ||
          waypoint.MetaTag == MetaTag.TWO_WHEEL_COUNT ||
          waypoint.MetaTag == MetaTag.FOUR_WHEEL_COUNT ||
          waypoint.MetaTag == MetaTag.BIG_CONTAINER_COUNT)
        {
          int count;
          if (int.TryParse(waypoint.MetaValue, out count))
          {
            if (waypoint.MetaTag == MetaTag.BAG_COUNT)
              result.NrOfBagCollections += count;
            else if (waypoint.MetaTag == MetaTag.TWO_WHEEL_COUNT)
              result.NrOf2WheelBinCollections += count;
            else if (waypoint.MetaTag == MetaTag.FOUR_WHEEL_COUNT)
              result.NrOf4WheelBinCollections += count;
            else if (waypoint.MetaTag == MetaTag.BIG_CONTAINER_COUNT)
              result.NrOfBigContainers += count;
          }
        }
      }
    }

    /// <summary>
    /// Berechnet die Gewichtswerte
    /// </summary>
    /// <param name="tracking"></param>
    /// <param name="result"></param>
    private void CalculateWeightValues(Tracking tracking, TrackingAnalysisResult result)
    {
      // Counts weighing events per fraction to use as the number of dumps; the first fraction is
      // tested first, and an event matching neither fraction is not counted.
      int firstFrationDumpCount = 0;
      int secondFrationDumpCount = 0;

      foreach (WeighingEvent weighingEvent in tracking.WeighingEvents)
      {
        if (weighingEvent.FractionId == tracking.Tour?.FirstFraction?.Id)
          firstFrationDumpCount++;
        else if (weighingEvent.FractionId == tracking.Tour?.SecondFraction?.Id)
          secondFrationDumpCount++;
      }

      result.TotalWeight = tracking.FirstFractionWeight + tracking.SecondFractionWeight;

      // Example: first fraction weight 9000 over 3 matching events gives 3000. The checks below
      // set a non-finite average, as from a fraction without matching events, to 0.
      result.AvgWeightPerDumpFirstFraction = Math.Round(tracking.FirstFractionWeight / firstFrationDumpCount, 2);
      result.AvgWeightPerDumpSecondFraction = Math.Round(tracking.SecondFractionWeight / secondFrationDumpCount, 2);

      if (double.IsInfinity(result.AvgWeightPerDumpFirstFraction) || double.IsNaN(result.AvgWeightPerDumpFirstFraction))
        result.AvgWeightPerDumpFirstFraction = 0;
      if (double.IsInfinity(result.AvgWeightPerDumpSecondFraction) || double.IsNaN(result.AvgWeightPerDumpSecondFraction))
        result.AvgWeightPerDumpSecondFraction = 0;
    }

    private void CalculateAverageValues(Tracking tracking, TrackingAnalysisResult result)
    {
      result.AvgWeightPerCollectionPoint = Math.Round((tracking.FirstFractionWeight + tracking.SecondFractionWeight) / result.NrOfCollectionPoints, 2);

      double firstFractionVolume = 0;
      double secondFractionVolume = 0;

      // Volume is weight divided by the uncompressed density, times 1000. Example: weight 2000 and
      // density 400 give 5000.
      if (tracking.Tour.FirstFraction != null)
      {
        firstFractionVolume = tracking.FirstFractionWeight / tracking.Tour.FirstFraction.DensityUncompressed * 1000;
      }
      if (tracking.Tour.SecondFraction != null)
      {
        secondFractionVolume = tracking.SecondFractionWeight / tracking.Tour.SecondFraction.DensityUncompressed * 1000;
      }
      else
      {
        secondFractionVolume = 0;
      }

      // A tracking without collection points divides by zero here; the check below sets that
      // non-finite value to 0.
      result.AvgVolumePerCollectionPoint = Math.Round((firstFractionVolume + secondFractionVolume) / result.NrOfCollectionPoints, 2);
      if (double.IsNaN(result.AvgVolumePerCollectionPoint) || double.IsInfinity(result.AvgVolumePerCollectionPoint))
      {
        result.AvgVolumePerCollectionPoint = 0;
      }

      result.CollectionPerformance = Math.Round((tracking.FirstFractionWeight + tracking.SecondFractionWeight) / result.Durations.Collection, 2);
      result.TotalPerformance = Math.Round((tracking.FirstFractionWeight + tracking.SecondFractionWeight) / result.Durations.Total, 2);
      // Weight is divided by 1000 before dividing the distance by it. Example: 120 km and a
      // combined weight of 8000 give 120 / 8 = 15.
      result.KilometersPerTon = result.Distances.Total / ((tracking.FirstFractionWeight + tracking.SecondFractionWeight) / 1000);

      // The distance is rounded to two decimals before the division, and the hours pass through a
      // TimeSpan, which is then read back in hours.
      double distance = Math.Round(result.Distances.NoCollectionWithoutDump, 2);
      TimeSpan duration = TimeSpan.FromHours(result.Durations.NoCollectionWithoutDump);
      result.AvgSpeedNoCollection = Math.Round(distance / duration.TotalHours, 2);
      result.AvgSpeedCollection = Math.Round(result.Distances.Collection / result.Durations.Collection, 2);
      // Each segment speed below is distance over duration, set to 0 when the segment has no
      // positive duration; the mixed collection-connection speed has no else branch and keeps its
      // earlier value in that case.
      if (result.Durations.Approach > 0)
      {
        result.AvgSpeedApproach = Math.Round(result.Distances.Approach / result.Durations.Approach, 2);
      }
      else
      {
        result.AvgSpeedApproach = 0;
      }
      if (result.Durations.Connection > 0)
      {
        result.AvgSpeedConnection = Math.Round(result.Distances.Connection / result.Durations.Connection, 2);
      }
      else
      {
        result.AvgSpeedConnection = 0;
      }
      if (result.Durations.MixedCollectionConnection > 0)
      {
        result.AvgSpeedMixedCollectionConnection = Math.Round(result.Distances.MixedCollectionConnection / result.Durations.MixedCollectionConnection, 2);
      }
      if (result.Durations.DumpDriving > 0)
      {
        result.AvgSpeedDumpDriving = Math.Round(result.Distances.DumpDriving / result.Durations.DumpDriving, 2);
      }
      else
      {
        result.AvgSpeedDumpDriving = 0;
      }
      if (result.Durations.Dump > 0)
      {
        result.AvgSpeedDump = Math.Round(result.Distances.Dump / result.Durations.Dump, 2);
      }
      else
      {
        result.AvgSpeedDump = 0;
      }
      if (result.Durations.Return > 0)
      {
        result.AvgSpeedReturn = Math.Round(result.Distances.Return / result.Durations.Return, 2);
      }
      else
      {
        result.AvgSpeedReturn = 0;
      }
      if (result.Durations.Break > 0)
      {
        result.AvgSpeedBreak = Math.Round(result.Distances.Break / result.Durations.Break, 2);
      }
      else
      {
        result.AvgSpeedBreak = 0;
      }
      result.AvgSpeedTotal = Math.Round(result.Distances.Total / result.Durations.Total, 2);
      // Hourly cost adds vehicle, driver and each loader. Example: 80 + 35 + 30 × 2 loaders = 175
      // per hour, so 8 h of Durations.Total give 1400.
      double vehicleCosts = tracking.Vehicle.CostsVehiclePerHour + tracking.Vehicle.CostsDriverPerHour + (tracking.Vehicle.CostsLoaderPerHour * (int)tracking.NrOfLoaders);
      result.TotalCosts = Math.Round(result.Durations.Total * vehicleCosts, 2);
      // MaxDrivingDuration is divided by 60 before comparing it with the total duration. Example:
      // 600 gives 10, so a total of 10.5 counts as exceeded.
      result.IsVehicleDrivingTimeExceeded = (result.Durations.Total > ((double)result.Tracking.Vehicle.MaxDrivingDuration / 60));
    }

    /// <summary>
    /// The first fraction is always evaluated; the second only when the tour has one, otherwise
    /// SecondFractionAvgVatLoadingTime is left unchanged.
    /// </summary>
    private void CalculateVatLoadingTimes(Tracking tracking, TrackingAnalysisResult result)
    {
      double avgVatLoadingTime = 0;
      CalculateVatLoadingTimes(tracking, tracking.Tour.FirstFraction, out avgVatLoadingTime);
      result.FirstFractionAvgVatLoadingTime = avgVatLoadingTime;
      if (tracking.Tour.SecondFraction != null)
      {
        CalculateVatLoadingTimes(tracking, tracking.Tour.SecondFraction, out avgVatLoadingTime);
        result.SecondFractionAvgVatLoadingTime = avgVatLoadingTime;
      }
    }

    /// <summary>
    /// Gives seconds per vat: it sums the whole duration of every collection waypoint holding at
    /// least one vat of the fraction and divides by the number of such vats. Example: a 60 s
    /// waypoint with 2 vats and a 30 s waypoint with 1 vat give 90 / 3 = 30 s.
    /// </summary>
    private void CalculateVatLoadingTimes(Tracking tracking, Fraction fraction, out double avgVatLoadingTime)
    {
      TimeSpan sumLoadingTime = new TimeSpan(0);
      int totalVatLoadingCount = 0;
      foreach (TrackingWaypoint waypoint in tracking)
      {
        if (PointBaseTypes.Collection.Contains(waypoint.Type))
        {
          var vatList = waypoint.CollectionEvents.Select(ce => ce.Vat).Where(vat => vat != null && vat.Fraction.Equals(fraction)).ToList();
          if (vatList.Count > 0)
          {
            // The full waypoint duration is added even when vats of other fractions were emptied
            // at the same waypoint.
            sumLoadingTime = sumLoadingTime.Add(waypoint.Duration);
            totalVatLoadingCount += vatList.Count;
          }
        }
      }
      // With no matching vats the average stays 0 instead of dividing by zero.
      avgVatLoadingTime = 0;
      if (totalVatLoadingCount > 0)
        avgVatLoadingTime = sumLoadingTime.TotalSeconds / totalVatLoadingCount;
    }

    /// <summary>
    /// Validiert die übergebenen Parameter und wirft Exceptions wenn die Parameter nicht valide sind
    /// </summary>
    public void Validate()
    {
      // Stops at the first failed check and names the field in the exception. Vehicle costs of 0
      // pass, since only negative values are rejected, and the second weight is checked only when
      // a second fraction exists.
      if (this.Tracking == null)
        throw new ValidationException("Es wurde keine Aufzeichnung ausgewählt", "Tracking");
      if (string.IsNullOrEmpty(this.Tracking.Name))
        throw new ValidationException("Es wurde kein Name für das Protokoll angegeben", "Name");
      if (this.Tracking.Vehicle == null)
        throw new ValidationException("Es wurde kein Fahrzeug ausgewählt", "Vehicle");
      if (this.Tracking.Vehicle.CostsVehiclePerHour < 0)
        throw new ValidationException("Die Fahrzeugkosten müssen größer als 0 sein", "VehicleCosts");
      if (this.Tracking.Tour == null)
        throw new ValidationException("Der Aufzeichnung ist keine Tour zugeordnet!", "Tour");
      if (this.Tracking.Tour.FirstFraction == null)
        throw new ValidationException("Es wurde keine Fraktion ausgewählt", "FirstFraction");
      if (this.Tracking.FirstFractionWeight < 0)
        throw new ValidationException("Die Abfallmenge der ersten Fraktion muss 0 oder größer als 0 sein", "TrashFirstFraction");
      if (this.Tracking.Tour.SecondFraction != null && this.Tracking.SecondFractionWeight < 0)
        throw new ValidationException("Die Abfallmenge der zweiten Fraktion muss 0 oder größer als 0 sein", "TrashSecondFraction");
    }
  }
}
