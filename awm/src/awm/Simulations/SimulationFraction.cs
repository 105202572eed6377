/*
 * Holds per-fraction simulation settings: the wrapped waste fraction, the kind of weight
 * calculation, and the volumes, emptying times and usage rules for small and large bins. Each
 * setter follows the same order. It runs a range check where one exists, then calls SetDirty with
 * the old and new value, then stores the field, then raises PropertyChanged. A rejected value
 * therefore throws before the object is touched. The name is read from the wrapped Fraction and
 * cannot be set here.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using zalnetec.awm.Planning;
using zalnetec.awm.Simulations.CollectionVats;
using zalnetec.awm.Waste;

using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Simulations
{
    [FriendlyName("Die", "Simulationsfraktion", "Die", "Simulationsfraktionen")]
    public class SimulationFraction : LayerObject
    {
        /// <summary>
        /// Defaults include a 120 litre small bin emptied in 10 seconds and a 660 litre large bin
        /// emptied in 50 seconds. Both bin kinds are enabled, both service-time switches are off,
        /// and UseSmallVatsAsBags stays at its field default of false.
        /// </summary>
        public static SimulationFraction CreateDefault()
        {
            return new SimulationFraction()
            {
                ExposeThreshold = 50,
                LargeVatInhabitantsThreshold = 30,
                LargeVatLoadingTime = 50,
                LargeVatVolume = 660,
                LargeVatVolumeThreshold = 400,
                SmallVatLoadingTime = 10,
                SmallVatVolume = 120,
                StaticWeightPerPersonAndYear = 100,
                UseLargeVats = true,
                UseSmallVats = true,
                VatFillStrategy = VatFillStrategy.Gleichverteilt,
                WeightCalculationType = WeightCalculationType.Abfallmenge2,
                UseCollectionPointServiceTime = false,
                UseBinServiceTime = false
            };
        }

        /// <summary>
        /// Name der Fraktion der Fraktion
        /// </summary>
        public override string Name
        {
            get
            {
                // Returns null while no Fraction is assigned.
                return fraction?.Name;
            }
            set
            {
                // Any assignment throws, even one with the current name, because renaming belongs
                // to the Fraction object itself.
                throw new NotSupportedException("Setzen Sie den Namen der Fraktion über das Fraktionsobjekt selbst");
            }
        }

        /// <summary>
        /// The Fraction property is marked XmlIgnore, so this link is not written by the
        /// XmlSerializer.
        /// </summary>
        private Fraction fraction;
        /// <summary>
        /// Auszugrenzende Fraktion
        /// </summary>
        [XmlIgnore]
        public Fraction Fraction
        {
            get { return fraction; }
            set
            {
                // SetDirty runs before the assignment so that it receives the previous value
                // alongside the new one. Every setter in this class keeps that order.
                SetDirty(fraction, value);
                fraction = value;
                OnPropertyChanged(nameof(Fraction));
            }
        }

        private double staticWeightPerPersonAndYear;
        /// <summary>
        /// Statisches Gewicht in kg, das eine Person pro Jahr für diese Sammelfraktion verursacht (ist die Berechnung nicht über "Statische kg Werte" zu konfigurieren)
        /// </summary>
        [DisplayName("Gewicht pro Person und Jahr (kg)")]
        public double StaticWeightPerPersonAndYear
        {
            get { return staticWeightPerPersonAndYear; }
            set
            {
                // Only negative weights are rejected, and zero is accepted. The throw happens
                // before SetDirty, so the stored value stays as it was.
                if (value < 0) { throw new ArgumentOutOfRangeException(@"Der Wert für 'Gewicht pro Person und Jahr' muss 0 oder größer als 0 sein"); }
                SetDirty(staticWeightPerPersonAndYear, value);
                staticWeightPerPersonAndYear = value;
                OnPropertyChanged(nameof(StaticWeightPerPersonAndYear));
            }
        }

        private WeightCalculationType weightCalculationType;
        /// <summary>
        /// Auswahl der Art der Mengenberechnung
        /// </summary>
        public WeightCalculationType WeightCalculationType
        {
            get { return weightCalculationType; }
            // This setter has no range check, so any value of the enum is stored.
            set { SetDirty(weightCalculationType, value); weightCalculationType = value; OnPropertyChanged(nameof(WeightCalculationType)); }
        }

        private int smallVatLoadingTime;
        /// <summary>
        /// Entleerzeit für kleine Behälter in Sekunden
        /// </summary>
        public int SmallVatLoadingTime
        {
            get { return smallVatLoadingTime; }
            set
            {
                // Loading times are whole seconds, and zero is allowed.
                if (value < 0) { throw new ArgumentOutOfRangeException(@"Die Entleerzeit für kleine Behälter muss 0 oder größer als 0 sein!"); }
                SetDirty(smallVatLoadingTime, value);
                smallVatLoadingTime = value;
                OnPropertyChanged(nameof(SmallVatLoadingTime));
            }
        }

        private int largeVatLoadingTime;
        /// <summary>
        /// Entleerzeit für große Behälter in Sekunden
        /// </summary>
        public int LargeVatLoadingTime
        {
            get { return largeVatLoadingTime; }
            set
            {
                if (value < 0) { throw new ArgumentOutOfRangeException(@"Die Entleerzeit für große Behälter muss 0 oder größer als 0 sein!"); }
                SetDirty(largeVatLoadingTime, value);
                largeVatLoadingTime = value;
                OnPropertyChanged(nameof(LargeVatLoadingTime));
            }
        }

        /// <summary>
        /// This field starts at 120 while the other numeric fields start at 0, so an instance built
        /// with the plain constructor already has a 120 litre small bin.
        /// </summary>
        private int smallVatVolume = 120;
        /// <summary>
        /// Fassungsvermögen für kleine Behälter in Liter
        /// </summary>
        public int SmallVatVolume
        {
            get { return smallVatVolume; }
            set
            {
                // The check rejects only negative values, so 0 is accepted.
                if (value < 0) { throw new ArgumentOutOfRangeException(@"Das Volumen für kleine Behälter muss größer als 0 sein!"); }
                SetDirty(smallVatVolume, value);
                smallVatVolume = value;
                OnPropertyChanged(nameof(SmallVatVolume));
            }
        }

        private int largeVatVolume;
        /// <summary>
        /// Fassungsvermögen für große Behälter in Liter
        /// </summary>
        public int LargeVatVolume
        {
            get { return largeVatVolume; }
            set
            {
                // As with the small bin, only negative volumes throw.
                if (value < 0) { throw new ArgumentOutOfRangeException(@"Das Volumen für große Behälter muss größer als 0 sein!"); }
                SetDirty(largeVatVolume, value);
                largeVatVolume = value;
                OnPropertyChanged(nameof(LargeVatVolume));
            }
        }

        private bool useSmallVatsAsBags;
        /// <summary>
        /// Gibt an, ob Kleinbehälter als Säcke betrachtet werden. Die Ausgabe erfolgt dann dementsprechend.
        /// </summary>
        public bool UseSmallVatsAsBags
        {
            get { return useSmallVatsAsBags; }
            set
            {
                SetDirty(useSmallVatsAsBags, value);
                // The flag is only stored and announced; no other setting in this class depends on
                // it.
                useSmallVatsAsBags = value;

                OnPropertyChanged(nameof(UseSmallVatsAsBags));
            }
        }

        private bool useSmallVats;
        /// <summary>
        /// Gibt an, ob Kleinbehälter für die Sammelfraktion zugelassen sind
        /// </summary>
        public bool UseSmallVats
        {
            get { return useSmallVats; }
            set
            {
                SetDirty(useSmallVats, value);
                // Changing this flag also changes UseVats, but only UseSmallVats is raised as
                // changed. The same holds for UseLargeVats.
                useSmallVats = value;
                OnPropertyChanged(nameof(UseSmallVats));
            }
        }

        private bool useLargeVats;
        /// <summary>
        /// Gibt an, ob Großbehälter für die Sammelfraktion zugelassen sind
        /// </summary>        
        public bool UseLargeVats
        {
            get { return useLargeVats; }
            set
            {
                SetDirty(useLargeVats, value);
                useLargeVats = value;
                OnPropertyChanged(nameof(UseLargeVats));
            }
        }

        /// <summary>
        /// Gibt an, ob für die Sammelfraktion Behälter verwendet werden
        /// </summary>
        public bool UseVats
        {
            // This value is derived and has no field or change notification of its own. It is true
            // when either bin kind is enabled; for example, small off and large on gives true.
            get { return UseSmallVats || UseLargeVats; }
        }

        private VatFillStrategy vatFillStrategy;
        /// <summary>
        /// Strategie für Behälterverteilung
        /// </summary>
        public VatFillStrategy VatFillStrategy
        {
            get { return vatFillStrategy; }
            set
            {
                SetDirty(vatFillStrategy, value);
                vatFillStrategy = value;
                OnPropertyChanged(nameof(VatFillStrategy));
            }
        }

        private int largeVatInhabitantsThreshold;
        /// <summary>
        /// Mindesteinwohnerzahl für die Verwendung von Großbehältern im Wohngebiet
        /// </summary>
        public int LargeVatInhabitantsThreshold
        {
            get { return largeVatInhabitantsThreshold; }
            set
            {
                // Negative inhabitant counts throw before SetDirty, so the previous threshold is
                // kept.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(@"Die Mindesteinwohnerzahl für Großbehälter muss 0 oder größer als 0 sein!");
                };
                SetDirty(largeVatInhabitantsThreshold, value);
                largeVatInhabitantsThreshold = value;
                OnPropertyChanged(nameof(LargeVatInhabitantsThreshold));
            }
        }

        private int largeVatVolumeThreshold;
        /// <summary>
        /// Mindestvolumen für die Bereitstellung von Großbehältern (wenn nach Volumen berechnet wird)
        /// </summary>
        public int LargeVatVolumeThreshold
        {
            get { return largeVatVolumeThreshold; }
            set
            {
                // Zero is allowed, and only negative volumes throw.
                if (value < 0) { throw new ArgumentOutOfRangeException(@"Das Mindestvolumen für Großbehälter muss 0 oder größer als 0 sein!"); };
                SetDirty(largeVatVolumeThreshold, value);
                largeVatVolumeThreshold = value;
                OnPropertyChanged(nameof(LargeVatVolumeThreshold));
            }
        }

        private int exposeThreshold;
        /// <summary>
        /// Mindestfüllgrad für die Bereitstellung (für fill degree simulation)
        /// </summary>
        public int ExposeThreshold
        {
            get { return exposeThreshold; }
            set
            {
                // The threshold is a percentage from 0 to 100 inclusive, so -1 and 101 both throw.
                // CreateDefault uses 50.
                if (value < 0 || value > 100)
                {
                    throw new ArgumentOutOfRangeException(@"Der Mindestfüllgrad für die Behälterbereitstellung muss zwischen 0 und 100 liegen!");
                };
                SetDirty(exposeThreshold, value);
                exposeThreshold = value;
                OnPropertyChanged(nameof(ExposeThreshold));
            }
        }

        private bool useCollectionPointServiceTime;

        /// <summary>
        /// Gibt an, ob die Entlaedezeit aus dem Sammelelement verwendet werden soll.
        /// </summary>
        public bool UseCollectionPointServiceTime
        {
            get
            {
                return useCollectionPointServiceTime;
            }

            set
            {
                // This switch and UseBinServiceTime are independent flags, and nothing here
                // prevents both from being true.
                SetDirty(useCollectionPointServiceTime, value);
                useCollectionPointServiceTime = value;
                OnPropertyChanged(nameof(UseCollectionPointServiceTime));
            }
        }

        private bool useBinServiceTime;

        /// <summary>
        /// Gibt an, ob die Entlaedezeit aus der Fraktion verwendet werden soll.
        /// </summary>
        public bool UseBinServiceTime
        {
            get
            {
                return useBinServiceTime;
            }

            set
            {
                SetDirty(useBinServiceTime, value);
                useBinServiceTime = value;
                OnPropertyChanged(nameof(UseBinServiceTime));
            }
        }

        /// <summary>
        /// Infos zur Simulationsfraktion kompakt
        /// </summary>
        /// <returns>String mit kurzer Infos zur Simulationsfraktion</returns>
        public override string ToString()
        {
            // The text comes only from the wrapped Fraction; no bin settings are included.
            return Fraction.ToStringIfNotNull();
        }
    }
}
