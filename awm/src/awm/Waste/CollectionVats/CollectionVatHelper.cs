using Zalnetec.Library;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVatDepots;
using zalnetec.awm.Waste.DumpLocations;
using zalnetec.awm.Waste.Management;
using Zalnetec.Library.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Waste.CollectionVats
{
  public static class CollectionVatHelper
  {
    public static CollectionVat Create(string name = null, CollectionVat collectionVat = null)
    {
      CollectionVat newVat = collectionVat != null ? new CollectionVat(collectionVat) : new CollectionVat();
      if (!string.IsNullOrEmpty(name))
      {
        newVat.Name = name;
      }
      return newVat;
    }

    public static CollectionVatMovement Move(CollectionVat vatToMove, CollectionVatDepot newDepot, CollectionPoint newPoint = null, DateTime? moveDate = null)
    {
      moveDate = moveDate ?? DateTime.Now;
      // A bin with id -1 is treated as having no previous location, so nothing is removed from any
      // old list.
      CollectionPoint oldPoint = vatToMove.Id != -1 ? vatToMove.CollectionPoint : null;
      CollectionVatDepot oldDepot = vatToMove.Id != -1 ? vatToMove.CollectionVatDepot : null;
      // A bin stands either at a collection point or in a depot, never both.
      if (newDepot != null && newPoint != null)
      {
        throw new UserErrorException("Der Behälter kann nicht in ein Lager und in eine Sammelstelle verschoben werden!");
      }
      if (newDepot != null && newDepot == oldDepot)
      {
        throw new UserErrorException("Der Behälter ist bereits im Behälterlager in das Sie ihn verschieben möchten!");
      }
      if (newPoint != null && newPoint == oldPoint)
      {
        throw new UserErrorException("Der Behälter steht bereits auf der Sammelstelle auf die Sie ihn verschieben möchten!");
      }
      if (oldPoint != null)
      {
        oldPoint.Vats.Remove(vatToMove);
      }
      if (oldDepot != null)
      {
        oldDepot.Vats.Remove(vatToMove);
      }
      // The movement is recorded with the old and new locations before the bin is added to the new
      // collection.
      CollectionVatMovement movement = new CollectionVatMovement
      {
        Vat = vatToMove,
        Timestamp = moveDate.Value,
        OldPoint = oldPoint,
        NewPoint = newPoint,
        OldVatDepot = oldDepot,
        NewVatDepot = newDepot
      };
      if (newDepot != null)
      {
        newDepot.Vats.Add(vatToMove);
      }
      if (newPoint != null)
      {
        newPoint.Vats.Add(vatToMove);
      }
      vatToMove.LastMovement = moveDate.Value;
      return movement;
    }

    public static void AddBinServiceInfo(CollectionVat bin, BinServiceInfo newBinServiceInfo)
    {
      // Falls der Tarif gleichzeitige Nutzung erlaubt sind die alten Gültigkeiten der Services egal. Diese bleiben erhalten und die neue BSI wird vorne in der Liste angehangen.
      if (newBinServiceInfo.Tariff?.ConcurrentUsage == CollectionTariffConcurrentUsage.DoNotTerminateAnyOtherBinServiceInfo)
      {
        newBinServiceInfo.Validate(bin);
        bin.ServiceInfos.Insert(0,newBinServiceInfo);
        return;
      }

      //Ist der neue Tarif, oder die neue Service-Info, vom gleichen Typ wie eine bestehende aktive Info, dann muss der Zeitraum berechnet werden
      List<BinServiceInfo> correspondingOldBinServiceInfos;
      if (newBinServiceInfo.Tariff?.ConcurrentUsage == CollectionTariffConcurrentUsage.TerminateSameTariffBinServiceInfos)
      {
        // Only infos with the same tariff id count as competing; infos without a tariff match each
        // other via a null id.
        correspondingOldBinServiceInfos = bin.ServiceInfos.Where(bsi => bsi.Tariff?.Id == newBinServiceInfo.Tariff?.Id).ToList();
      }
      else
      {
        correspondingOldBinServiceInfos = bin.ServiceInfos.Where(bsi => bsi.ServiceType == newBinServiceInfo.ServiceType).ToList();
      }

      // Two periods overlap unless both are open-ended, in which case they pass here and the open
      // old one is cut or removed below. Example: old 01.01.–31.03. and new from 15.03. overlap
      // because 01.01. <= null-safe end and 15.03. <= 31.03.
      if (correspondingOldBinServiceInfos.Where(oldBinServiceInfo =>
          (newBinServiceInfo.ValidUntil != null || oldBinServiceInfo.ValidUntil != null) &&
          (newBinServiceInfo.ValidUntil == null || oldBinServiceInfo.ValidFrom <= newBinServiceInfo.ValidUntil) &&
          (oldBinServiceInfo.ValidUntil == null || newBinServiceInfo.ValidFrom <= oldBinServiceInfo.ValidUntil)).Any())
      {
        throw new ValidationException("Die Service-Infos in diesem Behälter überschneiden sich, das ist nicht zulässig! Bitte kontrollieren Sie Ihre Eingabe und ändern Sie ggf. bestehende Service-Infos vorher ab.");
      }

      List<BinServiceInfo> binServiceInfosToDelete = new List<BinServiceInfo>();

      var correspondingOffenOldServiceInfos = correspondingOldBinServiceInfos.Where(bsi => bsi.ValidUntil == null).ToList();
      if (correspondingOffenOldServiceInfos.Any())
      {
        // Es sind noch aktive Service-Infos vorhanden, die in der Überschneidung enden müssen
        foreach (BinServiceInfo oldBinServiceInfo in correspondingOffenOldServiceInfos)
        {
          // Wenn die alte Info vor der neuen beginnt wird das Ende angepasst
          if (oldBinServiceInfo.ValidFrom < newBinServiceInfo.ValidFrom)
          {
            // The old open period ends the day before the new one starts, so a new start of 01.05.
            // closes the old one on 30.04.
            oldBinServiceInfo.ValidUntil = newBinServiceInfo.ValidFrom.AddDays(-1);
          }
          // Beginnen beide Infos zum gleichen Datum, wird die alte Info entfernt
          else if (oldBinServiceInfo.ValidFrom == newBinServiceInfo.ValidFrom)
          {
            // An open old period with the same start would cover exactly the new period, so it is
            // removed instead of getting an end before its start.
            binServiceInfosToDelete.Add(oldBinServiceInfo);
          }
        }

        // Only open old periods are considered here; closed ones were already rejected above if
        // they overlapped.
        DateTime earliestOldServiceInfoStart = correspondingOffenOldServiceInfos.Select(bsi => bsi.ValidFrom).Min();
        // Gibt es eine alte Info, die später anfängt als die neue Info, dann beendet sich die neue Info, bevor die alte beginnt.
        if (earliestOldServiceInfoStart > newBinServiceInfo.ValidFrom)
        {
          if (newBinServiceInfo.ValidUntil == null)
          {
            // An open new period that starts before an existing open one must end the day before
            // it, e.g. new from 01.02. and old from 01.03. gives the new one an end of 28.02. or
            // 29.02.
            newBinServiceInfo.ValidUntil = earliestOldServiceInfoStart.AddDays(-1);
          }
        }
      }
      // Removal happens after the loop so the list being enumerated is not changed during
      // iteration.
      bin.ServiceInfos.RemoveRange(binServiceInfosToDelete);
      newBinServiceInfo.Validate(bin);
      bin.ServiceInfos.Insert(0, newBinServiceInfo);
    }

    /// <summary>
    /// Setzt die Anzahl der Abfuhren pro Jahr für alle übergebenen Behälter
    /// </summary>
    /// <param name="bins">Die Behälter die geändert werden sollen</param>
    /// <param name="collectionsPerYear">Die neue Anzahl Abfuhren pro Jahr</param>
    /// <returns>Anzahl der Behälter die geändert wurden</returns>
    public static int SetCollectionsPerYear(IEnumerable<CollectionVat> bins, int collectionsPerYear)
    {
      // Negative counts change nothing and report zero bins changed.
      if (collectionsPerYear < 0)
      {
        return 0;
      }

      return UpdateCollectionServiceInfos(bins, binServiceInfo => { binServiceInfo.CollectionsPerYear = collectionsPerYear; });
    }

    public static int SetCollectionTariff(IEnumerable<CollectionVat> bins, CollectionTariff collectionTariff)
    {
      return UpdateCollectionServiceInfos(bins, binServiceInfo => { binServiceInfo.Tariff = collectionTariff; });
    }

    public static int SetCollectionProperties(IEnumerable<CollectionVat> bins, int collectionsPerYear, CollectionTariff collectionTariff)
    {
      if (collectionsPerYear < 0)
      {
        return 0;
      }

      return UpdateCollectionServiceInfos(bins, binServiceInfo =>
      {
        binServiceInfo.CollectionsPerYear = collectionsPerYear;
        binServiceInfo.Tariff = collectionTariff;
      });
    }

    private static int UpdateCollectionServiceInfos(IEnumerable<CollectionVat> bins, Action<BinServiceInfo> updateCollectionServiceInfo)
    {
      if (bins == null)
      {
        return 0;
      }
      var binsList = bins.ToList();
      // Bulk updates assume exactly one active collection info per bin, so any tariff other than
      // the default concurrency mode aborts before anything is changed.
      if (binsList.SelectMany(bin => bin.CurrentBinServicesWithCollection).Where(bsi => bsi.Tariff != null).Where(bsi => bsi.Tariff.ConcurrentUsage != default(CollectionTariffConcurrentUsage)).Any())
      {
        // Dieser Vorgang darf für Behälter, welche einen Tarif haben der gleichzeitige Nutzung erlaubt, nicht genutzt werden.
        throw new Exception("Diese Funktion ist bei Behältern mit Tarifen, welche mehrere aktive Behälter-Service-Infos erlauben nicht zulässig.");
      }

      bool resetOldCollectionServiceInfos = true;
      // The question is asked once for all bins, so the answer applies to every bin in the list.
      if (binsList.Sum(b => b.ServiceInfos.Where(bsi => bsi.ServiceType == BinServiceType.Collection).Count(bsi => bsi.ValidFrom > DateTime.Now.Date)) >= 1)
      {
        // Es sind BinServiceInfos vorhanden, welche erst in der Zukunft gültig werden sollen. Diese müssen nun gelöscht oder an die Bearbeitungszeit angepasst werden
        if (System.Windows.MessageBox.Show(
              $"Es sind Behälter-Service-Infos vorhanden, welche erst in der Zukunft gültig werden. Wollen Sie diese überschreiben?", "Behälter-Service-Infos überschreiben?", System.Windows.MessageBoxButton.YesNo,
              System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.No)
        {
          resetOldCollectionServiceInfos = false;
        }
      }

      int numberOfBinsChanged = 0;
      foreach (var bin in binsList)
      {
        // Zuerst müssen die bestehenden CollectionServiceInfos beendet werden:
        var oldServiceInfo = bin.CurrentBinServicesWithCollection.FirstOrDefault();
        List<BinServiceInfo> oldCollectionServiceInfos = new List<BinServiceInfo>();
        foreach (var currentCollectionVatServiceInfo in bin.ServiceInfos.Where(bsi => bsi.ServiceType == BinServiceType.Collection))
        {
          // Infos starting today count as not yet active as well, so with a reset they are removed
          // rather than ending yesterday.
          if (currentCollectionVatServiceInfo.ValidFrom.Date >= DateTime.Now.Date)
          {
            // Diese Service-Infos sind bis HEUTE noch überhaupt noch nicht aktiv.
            oldCollectionServiceInfos.Add(currentCollectionVatServiceInfo);
          }
          else if(currentCollectionVatServiceInfo.ValidUntil == null)
          {
            // Die Service-Info ist aktiv und wird nun Ende gestzt
            currentCollectionVatServiceInfo.ValidUntil = DateTime.Now.AddDays(-1).Date;
          }
        }

        DateTime? futureServiceInfosDeleteAt = null;
        if (resetOldCollectionServiceInfos)
        {
          // Falls die alten Infos gelöscht werden müssen
          bin.ServiceInfos.RemoveRange(oldCollectionServiceInfos);
        }
        else if (oldCollectionServiceInfos.Count > 0)
        {
          // Falls die alten Service-Infos NICHT gelöscht werden sollen das Löschdatum ermitteln (1 Tag vor der ersten Info)
          // Infos starting today are replaced by the new info; only infos starting later are kept.
          bin.ServiceInfos.RemoveRange(oldCollectionServiceInfos.Where(bsi => bsi.ValidFrom.Date <= DateTime.Now.Date).ToList());
          futureServiceInfosDeleteAt = oldCollectionServiceInfos.Where(bsi => bsi.ValidFrom.Date > DateTime.Now.Date).Select(bsi => (DateTime?)bsi.ValidFrom).Min()?.AddDays(-1);
        }

        // Neue Service-Info mit Kopie der alten Daten erzeugen:
        var newBinServiceInfo = new BinServiceInfo
        {
          ServiceType = BinServiceType.Collection,
          BinId = bin.Id,
          ValidFrom = DateTime.Today,
        };

        // Falls es vor dem Anlegen dieser neuen Info eine Info gab, dann wird dieser als Vorlage für die neu Info genommen
        if (oldServiceInfo != null)
        {
          // The copy replaces the fresh info built above; whether it keeps the old ValidFrom
          // depends on Copy, which also decides the new period start.
          newBinServiceInfo = oldServiceInfo.Copy();
        }

        // Null means open-ended unless future infos were kept.
        newBinServiceInfo.ValidUntil = futureServiceInfosDeleteAt;
        updateCollectionServiceInfo(newBinServiceInfo);
        newBinServiceInfo.Validate(bin);

        bin.ServiceInfos.Insert(0, newBinServiceInfo);

        numberOfBinsChanged++;
      }
      return numberOfBinsChanged;
    }

    /// <summary>
    /// Ordnet alle übergebenen Behältern einen Abladeort zu, falls das Behältertyp für den Abladeort freigegeben ist (Prüfung nicht im MA Programm)
    /// </summary>
    /// <param name="bins">Die Behälter die geändert werden sollen</param>
    /// <param name="dumpLocation">Der Abladeort der zugeordnet werden soll</param>
    /// <returns>Anzahl der Behälter die geändert wurden</returns>
    public static int AddDumpLocation(IEnumerable<CollectionVat> bins, DumpLocation dumpLocation)
    {
      int numberOfBinsChanged = 0;
      foreach (var bin in bins)
      {
        // Falls es den Abladeort noch nicht gibt für diesen Behälter, dann soll er hinzugefügt werden.
        if (!bin.DumpLocations.Any(binDumpLocation => binDumpLocation.DumpLocation == dumpLocation))
        {
          bin.DumpLocations.Add(new BinDumpLocation
          {
            BinId = bin.Id,
            DumpLocation = dumpLocation,
          });

          numberOfBinsChanged++;
        }
      }

      return numberOfBinsChanged;
    }

    /// <summary>
    /// Entfernt eine Zuordnung eines Abladesortes bei allen übergebenen Behältern, sodass diese Abladesortes nicht mehr verwendet werden kann.
    /// </summary>
    /// <param name="bins">Die Behälter die geändert werden sollen</param>
    /// <param name="dumpLocation">Der Abladeort der entfernt werden soll</param>
    /// <returns>Anzahl der Behälter die geändert wurden</returns>
    public static int RemoveDumpLocation(IEnumerable<CollectionVat> bins, DumpLocation dumpLocation)
    {
      int numberOfBinsChanged = 0;
      foreach (var bin in bins)
      {
        // All matching entries are removed, so duplicates go in one step while the bin counts
        // once.
        List<BinDumpLocation> dumpLocationsToRemove = bin.DumpLocations.Where(binDumpLocation => binDumpLocation.DumpLocation == dumpLocation).ToList();
        if (dumpLocationsToRemove.Count > 0)
        {
          bin.DumpLocations.RemoveRange(dumpLocationsToRemove);
          numberOfBinsChanged++;
        }
      }

      return numberOfBinsChanged;
    }

    public static void Delete(CollectionVat vat)
    {
      Delete(new List<CollectionVat>{vat});
    }

    public static void Delete(IList<CollectionVat> vats)
    {
      // Iterating a copy lets the caller pass a list that Move changes through the point or depot
      // vat collections.
      foreach (var vat in vats.ToList())
      {
        // Moving to neither a point nor a depot takes the bin off its current location and records
        // that as its last movement.
        vat.Movements.Add(Move(vat, null, null));
        vat.IsDeleted = true;
        vat.Deleted = DateTime.Now;
        vat.LastChange = DateTime.Now;
      }
    }

    private static IEnumerable<BinServiceInfo> GetCollectionServiceInfosForDate(CollectionVat vat, DateTime date)
    {
      // Newest start first, and for equal starts the higher id first.
      return vat.ServiceInfos.Where(x => x.ServiceType== BinServiceType.Collection && x.Contains(date)).OrderByDescending(x => x.ValidFrom).ThenByDescending(x => x.Id);
    }

    public static Dictionary<CollectionVat, List<(int, CollectionTariff)>> GetCollectionInformationForDate(List<CollectionVat> collectionVats, DateTime? date)
    {
      // Infos are grouped by tariff id and their yearly counts added, e.g. two infos of 26 and 12
      // with one tariff give (38, tariff). A null date means today; the time part is dropped.
      return collectionVats.ToDictionary(vat => vat, vat => GetCollectionServiceInfosForDate(vat, (date ?? DateTime.Now).Date).GroupBy(bsi => bsi.Tariff?.Id).Select(group => (group.Sum(bsi => bsi.CollectionsPerYear), group.First().Tariff)).ToList());
    }
  }
}
