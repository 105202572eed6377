using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Date = zalnetec.awm.Data.Date;

namespace zalnetec.awm.Waste.CollectionVats
{
	/// <summary>
	/// Service-Information über einen Behälter (z.B. 40L, 4weekly, 1100L, 52 times per year, ...)
	/// </summary>
	[FriendlyName("Die", "Serviceinfo", "Die", "Serviceinfos")]
	public class BinServiceInfo : LayerObject
	{
		public BinServiceInfo()
		{
			ValidFrom = DateTime.Today;
		}

		/// <summary>
		/// The season Date objects carry their own dirty state. Editing them in place does not go
		/// through the setters, so it is reported here. MarkAsNotDirty resets them as well.
		/// </summary>
		public override bool HasDirtyComponents
		{
			get
			{
				if (base.HasDirtyComponents)
				{
					return true;
				}

				if (SeasonStart != null && SeasonStart.IsDirty)
				{
					return true;
				}

				if (SeasonEnd != null && SeasonEnd.IsDirty)
				{
					return true;
				}

				return false;
			}
			protected set => base.HasDirtyComponents = value;
		}
		/// <summary>
		/// Der Behälter
		/// </summary>
		public int BinId
		{
			get => this.binId;
			set
			{
				SetDirty(this.binId, value);
				this.binId = value;
				OnPropertyChanged(nameof(BinId));
			}
		}

		/// <summary>
		/// Die Sequenznummer
		/// </summary>
		public int? Sequence
		{
			get => this.sequence;
			set
			{
				SetDirty(this.Sequence, value);
				this.sequence = value;
				OnPropertyChanged(nameof(Sequence));
			}
		}

		/// <summary>
		/// Angabe, um welchen Service-Typ worum es sich beim Behälter hier handelt
		/// </summary>
		public BinServiceType ServiceType
		{
			get => this.serviceType;
			set
			{
				SetDirty(this.serviceType, value);
				this.serviceType = value;
				OnPropertyChanged(nameof(ServiceType));
				// Bound views of the collection count are refreshed as well when the type changes.
				OnPropertyChanged(nameof(CollectionsPerYear));
			}
		}

		/// <summary>
		/// Die Menge der Leerungen pro Jahr für einen Behälter
		/// </summary>
		public int CollectionsPerYear
		{
			get => this.collectionsPerYear;
			set
			{
				SetDirty(this.collectionsPerYear, value);
				this.collectionsPerYear = value;
				OnPropertyChanged(nameof(CollectionsPerYear));
			}
		}

		/// <summary>
		/// Wenn gesetzt, wird der Behälter nur an diesem Wochentag gelehrt.
		/// </summary>
		public DayOfWeek? Weekday
		{
			get => this.weekday;
			set
			{
				SetDirty(this.weekday, value);
				this.weekday = value;
				OnPropertyChanged(nameof(Weekday));
			}
		}

		private int binId = -1;

		private int? sequence;
		private BinServiceType serviceType;
		private int collectionsPerYear;
		private DayOfWeek? weekday;
		private DateTime validFrom = DateTime.Today;
		private DateTime? validUntil;
		private string description;
		private Date seasonStart;
		private Date seasonEnd;

		/// <summary>
		/// Das Gültigkeitsdatum ab, wenn nicht gesetzt um eine einmalige Änderung
		/// </summary>
		public DateTime ValidFrom
		{
			get => validFrom;
			set
			{
				// Only the date part is kept, so overlap and range checks work on whole days.
				SetDirty(validFrom, value.Date);
				validFrom = value.Date;
				OnPropertyChanged(nameof(ValidFrom));
			}
		}

		/// <summary>
		/// Das Gültigkeitsdatum bis, wenn nicht gesetzt ist die
		/// BinService bis auf Weiteres gültig.
		/// </summary>
		public DateTime? ValidUntil
		{
			get => this.validUntil;
			set
			{
				// A null value compares as false, so it is always accepted. The check uses the
				// current validFrom, so when both dates move later, set ValidFrom first. Otherwise
				// a valid new pair can throw here.
				if (value < validFrom)
				{
					throw new Exception("Das Gültig-Bis Datum muss größer sein als das Gültig-Ab Datum!");
				}

				SetDirty(this.validUntil, value?.Date);
				this.validUntil = value?.Date;
				OnPropertyChanged(nameof(ValidUntil));
			}
		}

		/// <summary>
		/// Eine Beschreibung (Optional)
		/// </summary>
		public string Description
		{
			get => this.description;
			set
			{
				SetDirty(this.Description, value);
				this.description = value;
				OnPropertyChanged(nameof(Description));
			}
		}

		/// <summary>
		/// Ruft den Verweis auf deinen Update des Property "Season" des Behälterservices in der XUI-Komponente hervor
		/// </summary>
		public void RaiseUpdateSeasonText()
		{
			OnPropertyChanged(nameof(SeasonText));
		}

		/// <summary>
		/// Der Saisonstart (z.B.: Start der Sommersaison)
		/// </summary>
		public Date SeasonStart
		{
			get => this.seasonStart;
			set
			{
				SetDirty(this.seasonStart, value);
				this.seasonStart = value;
				OnPropertyChanged(nameof(SeasonStart));
				OnPropertyChanged(nameof(SeasonText));
			}
		}

		/// <summary>
		/// Das Saisonende (z.B.: Ende der Wintersaison)
		/// </summary>
		public Date SeasonEnd
		{
			get => this.seasonEnd;
			set
			{
				SetDirty(this.seasonEnd, value);
				this.seasonEnd = value;
				OnPropertyChanged(nameof(SeasonEnd));
				OnPropertyChanged(nameof(SeasonText));
			}
		}

		/// <summary>
		/// Die Saison als Text
		/// </summary>
		public string SeasonText
		{
			get
			{
				// Gives e.g. "01.11 - 31.03". With only a start set it gives "01.11 - ", and with
				// only an end set it gives "31.03".
				var sb = new StringBuilder();

				if (SeasonStart != null)
				{
					sb.Append(SeasonStart.Day.ToString("00"));
					sb.Append(".");
					sb.Append(SeasonStart.Month.ToString("00"));
					sb.Append(" - ");
				}

				if (SeasonEnd != null)
				{
					sb.Append(SeasonEnd.Day.ToString("00"));
					sb.Append(".");
					sb.Append(SeasonEnd.Month.ToString("00"));
				}

				if (sb.Length == 0)
				{
					sb.Append("Keine Saison vorhanden");
				}

				return sb.ToString();
			}
		}

		private DateTime? divergentStart;
		/// <summary>
		/// Ab diesem Datum abweichendes erstes Abfuhrdatum. Das normale Datum, an dem die Leerung stattfinden soll, hat dann den Status "überspringen"
		/// </summary>
		public DateTime? DivergentStart
		{
			get
			{
				return divergentStart;
			}

			set
			{
				SetDirty(divergentStart, value);
				divergentStart = value;
				OnPropertyChanged(nameof(DivergentStart));
			}
		}

		private string externalId;

		/// <summary>
		/// Eine in anderen Systemen verwendete ID
		/// </summary>
		public string ExternalId
		{
			get => this.externalId;
			set
			{
				SetDirty(this.externalId, value);
				this.externalId = value;
				OnPropertyChanged(nameof(ExternalId));
			}
		}

		private Management.CollectionTariff tariff;
		/// <summary>
		/// Der dieser Serviceinfo zugrundeliegende ALK-Tarif
		/// </summary>
		public Management.CollectionTariff Tariff
		{
			get
			{
				return tariff;
			}
			set
			{
				SetDirty(tariff, value);
				tariff = value;
				OnPropertyChanged(nameof(Tariff));
			}
		}

		/// <summary>
		/// Prüft, ob der gegebene Zeitpunkt innerhalb des Gültigkeitszeitraums liegt.
		/// </summary>
		/// <param name="effectiveDate">Das Prüfdatum</param>
		/// <returns>Wahr, wenn der gegebene Zeitpunkt innerhalb des Gültigkeitszeitraums liegt. Falsch, wenn das nicht der Fall ist.</returns>
		public bool Contains(DateTime effectiveDate)
		{
			// A date matches only when it lies in the closed range ValidFrom..ValidUntil and, if
			// both season ends are set, also inside the season. A season with only one end set
			// does not restrict anything.
			if (effectiveDate >= ValidFrom && (!ValidUntil.HasValue || effectiveDate <= ValidUntil.Value))
			{
				if (seasonStart != null && seasonEnd != null)
				{
					var referenceDateStart = new DateTime(effectiveDate.Year, seasonStart.Month, seasonStart.Day);
					var referenceDateEnd = new DateTime(effectiveDate.Year, seasonEnd.Month, seasonEnd.Day);

					// When SeasonStart.Days is greater than SeasonEnd.Days, the season runs over
					// the year change and is anchored to the year pair around the date. For a
					// season of 01.11 - 31.03: 15.01.2024 is compared with 01.11.2023..31.03.2024
					// and is inside. 15.12.2024 is compared with 01.11.2024..31.03.2025 and is
					// inside. 15.06.2024 is compared with 01.11.2024..31.03.2025 and is outside.
					if (seasonStart.Days > seasonEnd.Days)
					{
						if (effectiveDate <= referenceDateEnd)
						{
							referenceDateStart = new DateTime(effectiveDate.Year - 1, seasonStart.Month, seasonStart.Day);
						}
						else
						{
							referenceDateEnd = new DateTime(effectiveDate.Year + 1, seasonEnd.Month, seasonEnd.Day);
						}
					}

					return effectiveDate <= referenceDateEnd && effectiveDate >= referenceDateStart;
				}
				else
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Gibt eine Kopie der Servícetype zurück
		/// </summary>
		public BinServiceInfo Copy()
		{
			var ret = new BinServiceInfo
			{
				BinId = this.BinId,
				CollectionsPerYear = this.CollectionsPerYear,
				DivergentStart = default,
				ExternalId = null,
				SeasonEnd = this.SeasonEnd == null ? null : new Date(this.SeasonEnd.Days),
				SeasonStart = this.SeasonStart == null ? null : new Date(this.SeasonStart.Days),
				Sequence = default,
				ServiceType = this.ServiceType,
				ValidFrom = DateTime.Today, // To be editable on copy
				Weekday = this.Weekday
			};

			ret.Name = null;
			ret.Tariff = this.Tariff;

			return ret;
		}

		/// <summary>
		/// Gibt einen String mit externer ID, Wochentag, Leerungen pro Jahr, Gültig-Ab Datum, abweichendem Start und Saison zurück
		/// </summary>
		/// <returns>String der Form: extId: Wochentag Nx dd.MM.yyyy Abweichend dd.MM.yyyy in Saison dd.MM - dd.MM</returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			if (!string.IsNullOrEmpty(ExternalId))
			{
				sb.Append(ExternalId + ": ");
			}

			if (Weekday.HasValue)
			{
				sb.Append(DayOfWeekHelper.ToString(Weekday.Value) + " ");
			}

			sb.AppendFormat("{0}x ", this.collectionsPerYear);

			sb.Append($"{ValidFrom.ToString("dd.MM.yyyy")} ");

			if (DivergentStart.HasValue)
			{
				sb.Append($"Abweichend {DivergentStart.Value.ToString("dd.MM.yyyy")} ");
			}

			if (SeasonStart != null && SeasonEnd != null)
			{
				sb.Append($"in Saison " + SeasonText + " ");
			}

			return sb.ToString();
		}

		public override void MarkAsNotDirty()
		{
			base.MarkAsNotDirty();

			SeasonStart?.MarkAsNotDirty();
			SeasonEnd?.MarkAsNotDirty();
		}

		/// <summary>
		/// Prüft die Serviceinfo gegen die übrigen Serviceinfos des Behälters
		/// </summary>
		/// <param name="bin">Der Behälter, zu dem die Serviceinfo gehört</param>
		public void Validate(CollectionVat bin)
		{
			if (ValidUntil.HasValue)
			{
				if (ValidUntil.Value < this.validFrom)
				{
					throw new ValidationException("Das Gültig-Bis Datum muss größer sein als das Gültig-Ab Datum!");
				}
			}

			// This works on a copy, so adding this instance for the check never changes
			// bin.ServiceInfos. An unsaved or new info is still checked against the stored ones.
			var allBSIs = new List<BinServiceInfo>(bin.ServiceInfos);

			if (!allBSIs.Contains(this))
			{
				allBSIs.Add(this);
			}

			// Every ordered pair is visited, so each conflict is seen twice. The first one found
			// throws.
			foreach (var bsi1 in allBSIs)
			{
				foreach (var bsi2 in allBSIs)
				{
					bool dontTerminateAnyOtherBinServiceInfo = false;
					bool dontTerminateSameTariffBinServiceInfos = false;

					// If either tariff is null, both exemptions stay false and the overlap rule
					// applies in full.
					if (bsi1.Tariff != null && bsi2.Tariff != null)
					{
						dontTerminateAnyOtherBinServiceInfo = bsi1.Tariff.ConcurrentUsage == Management.CollectionTariffConcurrentUsage.DoNotTerminateAnyOtherBinServiceInfo || bsi2.Tariff.ConcurrentUsage == Management.CollectionTariffConcurrentUsage.DoNotTerminateAnyOtherBinServiceInfo;
						// Overlap is allowed when either tariff never terminates others. It is
						// also allowed when both tariffs terminate only the same tariff and they
						// are different tariffs.
						dontTerminateSameTariffBinServiceInfos = bsi1.Tariff.ConcurrentUsage == Management.CollectionTariffConcurrentUsage.TerminateSameTariffBinServiceInfos && bsi2.Tariff.ConcurrentUsage == Management.CollectionTariffConcurrentUsage.TerminateSameTariffBinServiceInfos && bsi1.Tariff.Id != bsi2.Tariff.Id;
					}

					if (bsi1 != bsi2 && bsi1.ServiceType == bsi2.ServiceType && !dontTerminateAnyOtherBinServiceInfo && !dontTerminateSameTariffBinServiceInfos)
					{
						// The ranges are inclusive, and an open end counts as unbounded. Until
						// 31.03 and from 31.03 already overlap, so a follow-up plan must start one
						// day after the previous ValidUntil.
						if (bsi1.ValidFrom <= (bsi2.ValidUntil ?? DateTime.MaxValue) && bsi2.ValidFrom <= (bsi1.ValidUntil ?? DateTime.MaxValue))
						{
							throw new ValidationException($"Fehler in der Behälter-Service-Info des Behälters mit der ID {this.binId}:\r\n" +
								"Die Service-Infos in diesem Behälter überlappen sich, das ist nicht zulässig!");
						}
					}
				}
			}
		}
	}
}
