using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using System;
using System.Drawing;

namespace zalnetec.awm.Waste
{
    /// <summary>
    /// Waste fraction with densities, prices and bin defaults; converts between volume and weight
    /// and sorts by Name.
    /// </summary>
    [Serializable, FriendlyName("Die", "Fraktion", "Die", "Fraktionen")]
    public class Fraction: LayerObject, IComparable<Fraction>, IComparable
    {
        private string code;
        private long? gtin;
        private string description = "";
        private double pricePerTon;
        private string shortname = "";
        private Color color = Color.Transparent;
        private double densityCompressed;
        private double densityUncompressed;
        private double defaultWeightPerPerson;
        private int defaultSmallVatLoadingTime;
        private int defaultLargeVatLoadingTime;
        private int defaultLargeVatVolume = 1100;
        private int defaultSmallVatVolume = 120;
        private string productNumber;
        private string productName;
        private FractionCategory category;
        private int? defaultBagVolume;
        private int? defaultCollectionTariffId;
        private Fraction parentFraction;

        public string Code
        {
            get
            {
                return code;
            }

            set
            {
                // SetDirty receives the old and new values, so it must run before the field is
                // overwritten; after it, both arguments would be equal.
                SetDirty(code, value);
                code = value;
                OnPropertyChanged(nameof(Code));
            }
        }

        public long? GTIN
        {
            get
            {
                return gtin;
            }

            set
            {
                SetDirty(gtin, value);
                gtin = value;
                OnPropertyChanged(nameof(GTIN));
            }
        }

        /// <summary>
        /// The additional description for this fraction.
        /// </summary>
        public string Description
        {

            get
            {
                return description;
            }

            set
            {
                SetDirty(description, value);
                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// The price per ton of this fraction when collected
        /// </summary>
        public double PricePerTon
        {
            get
            {
                return pricePerTon;
            }

            set
            {
                SetDirty(pricePerTon, value);
                pricePerTon = value;
                OnPropertyChanged(nameof(PricePerTon));
            }
        }

        /// <summary>
        /// Gets or sets the shortname.
        /// </summary>
        /// <value>
        /// The shortname.
        /// </value>
        public string Shortname
        {

            get
            {
                return shortname;
            }

            set
            {
                SetDirty(shortname, value);
                shortname = value;
                OnPropertyChanged(nameof(Shortname));
            }
        }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>
        /// The color.
        /// </value>
        public Color Color
        {
            get
            {
                return color;
            }

            set
            {
                SetDirty(color, value);
                color = value;
                OnPropertyChanged(nameof(Color));
            }
        }

        /// <summary>
        /// Die Dichte in kg/m³ beim Abfuhrvorgang (gepresst).
        /// </summary>
		public double DensityCompressed
		{
			get
			{
				return densityCompressed;
			}

			set {
                // Negative densities are rejected, but zero is accepted. The volume conversions
                // then divide by zero.
                if(value < 0)
                {
                    throw new ArgumentOutOfRangeException("Der Wert für die gepresste Dichte muss größer oder gleich 0 sein.");
                }
                SetDirty(densityCompressed, value);
                densityCompressed = value;
                OnPropertyChanged(nameof(DensityCompressed));
            }
		}

        public double DensityUncompressed
        {
            get
            {
                return densityUncompressed;
            }

            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("Der Wert für die ungepresste Dichte muss größer oder gleich 0 sein.");
                }
                SetDirty(densityUncompressed, value);
                densityUncompressed = value;
                OnPropertyChanged(nameof(DensityUncompressed));
            }
        }

        /// <summary>
        /// Die Standard-Pro-Kopf-Menge.
        /// </summary>
        public double DefaultWeightPerPerson
        {
            get
            {
                return defaultWeightPerPerson;
            }

            set
            {
                // Zero is allowed; only negative amounts throw.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("Der Wert für das Standardgewicht pro Person muss größer oder gleich 0 sein.");
                }
                SetDirty(defaultWeightPerPerson, value);
                defaultWeightPerPerson = value;
                OnPropertyChanged(nameof(DefaultWeightPerPerson));
            }
        }

        /// <summary>
        /// The default time that it takes to unload a small Vat in seconds.
        /// </summary>
        public int DefaultSmallVatLoadingTime
        {
            get
            {
                return defaultSmallVatLoadingTime;
            }

            set
            {
                // The value is in seconds per the summary; zero is allowed and negative values
                // throw.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("Der Wert für die Standard-Entleerzeit von Kleinbehältern muss größer oder gleich 0 sein.");
                }
                SetDirty(defaultSmallVatLoadingTime, value);
                defaultSmallVatLoadingTime = value;
                OnPropertyChanged(nameof(DefaultSmallVatLoadingTime));
            }
        }

        /// <summary>
        /// The default time that it takes to unload a large Vat in seconds.
        /// </summary>
        public int DefaultLargeVatLoadingTime
        {
            get
            {
                return defaultLargeVatLoadingTime;
            }

            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("Der Wert für die Standard-Entleerzeit von Großbehältern muss größer oder gleich 0 sein.");
                }
                SetDirty(defaultLargeVatLoadingTime, value);
                defaultLargeVatLoadingTime = value;
                OnPropertyChanged(nameof(DefaultLargeVatLoadingTime));
            }
        }
		/// <summary>
		/// Gets or sets the default large vat volume.
		/// </summary>
		/// <value>
		/// The default large vat volume.
		/// </value>
		public int DefaultLargeVatVolume
		{
			get
			{
				return defaultLargeVatVolume;
			}

			set
			{
                // Only negative values throw, so a volume of 0 is accepted.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("Der Wert für das Standardvolumen von Großbehältern muss größer als 0 sein.");
                }
                SetDirty(defaultLargeVatVolume, value);
				defaultLargeVatVolume = value;
				OnPropertyChanged(nameof(DefaultLargeVatVolume));
			}
		}

		/// <summary>
		/// Gets or sets the default small vat volume.
		/// </summary>
		/// <value>
		/// The default small vat volume.
		/// </value>
		public int DefaultSmallVatVolume
		{
			get
			{
				return defaultSmallVatVolume;
			}

			set
			{
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("Der Wert für das Standardvolumen von Kleinbehältern muss größer als 0 sein.");
                }
                SetDirty(defaultSmallVatVolume, value);
				defaultSmallVatVolume = value;
				OnPropertyChanged(nameof(DefaultSmallVatVolume));
			}
		}

		/// <summary>
		/// Gets or sets the product number.
		/// </summary>
		/// <value>
		/// The product number.
		/// </value>
		public string ProductNumber
		{
			get
			{
				return productNumber;
			}

			set
			{
                SetDirty(productNumber, value);
				productNumber = value;
				OnPropertyChanged(nameof(ProductNumber));
			}
		}

		/// <summary>
		/// Gets or sets the name of the product.
		/// </summary>
		/// <value>
		/// The name of the product.
		/// </value>
		public string ProductName
		{
			get
			{
				return productName;
			}

			set
			{
                SetDirty(productName, value);
				productName = value;
				OnPropertyChanged(nameof(ProductName));
			}
		}

		/// <summary>
		/// Gets or sets the category.
		/// </summary>
		/// <value>
		/// The category.
		/// </value>
		public FractionCategory Category
		{
			get
			{
				return category;
			}

			set
			{
                SetDirty(category, value);
				category = value;
				OnPropertyChanged(nameof(Category));
			}
		}

		/// <summary>
		/// Gets or sets the default volume of the disposable plastic bag in liters, if some is defined.
		/// </summary>
		/// <value>
		/// The default volume of the disposable plastic bag.
		/// </value>
		public int? DefaultBagVolume
		{
			get
			{
				return defaultBagVolume;
			}

			set
			{
                SetDirty(defaultBagVolume, value);
				defaultBagVolume = value;
				OnPropertyChanged(nameof(DefaultBagVolume));
			}
		}

		/// <summary>
		/// Gets or sets the default tariff identifier.
		/// </summary>
		/// <value>
		/// The default tariff identifier.
		/// </value>
		public int? DefaultCollectionTariffId
		{
			get
			{
				return defaultCollectionTariffId;
			}

			set
			{
                SetDirty(defaultCollectionTariffId, value);
				defaultCollectionTariffId = value;
				OnPropertyChanged(nameof(DefaultCollectionTariffId));
			}
		}

		/// <summary>
		/// Gets or sets the parent fraction which can be used in tours, if the current
        /// fraction is not imported by the export interface.
		/// </summary>
		/// <value>
		/// The parent fraction.
		/// </value>
		public Fraction ParentFraction
		{
			get
			{
				return parentFraction;
			}

			set
			{
                SetDirty(parentFraction, value);
				parentFraction = value;
				OnPropertyChanged(nameof(ParentFraction));
			}
		}

        /// <summary>
        /// A property which holds an external id at runtime, does not get saved in the database.
        /// </summary>
        public string ExternalId { get; set; }


        /// <summary>
        /// Converts the volume into the compressed weight using the
        /// densities defined for the fraction 
        /// </summary>
        /// <param name="volume">The volume.</param>
        /// <returns></returns>
        public double ToCompressedWeight(double volume)
        {
            // A zero volume returns 0; a negative volume throws before any arithmetic.
            if(volume < 0)
            {
                throw new ArgumentOutOfRangeException("volume", "Der Wert für das Volumen muss größer oder gleich 0 sein.");
            }
            // The density is divided by 1000: a volume of 1100 at DensityCompressed 400 gives 1100
            // × 0.4 = 440.
            return volume * ( DensityCompressed / 1000);
        }

        /// <summary>
        /// Converts the volume into the uncompressed weight using the
        /// densities defined for the fraction 
        /// </summary>
        /// <param name="volume">The volume.</param>
        /// <returns></returns>
        public double ToUncompressedWeight(double volume)
        {
            if (volume < 0)
            {
                throw new ArgumentOutOfRangeException("volume", "Der Wert für das Volumen muss größer oder gleich 0 sein.");
            }
            // Same scaling as the compressed case: volume 120 at DensityUncompressed 150 gives 120
            // × 0.15 = 18.
            return volume * (DensityUncompressed / 1000);
        }

        /// <summary>
        /// Converts the weight into the compressed volume using the
        /// densities defined for the fraction
        /// </summary>
        /// <param name="weight">The weight.</param>
        /// <param name="alternativeDensityCompressed">If set to a value higher than 0, is used as alternative density.</param>
        /// <returns></returns>
        public double ToCompressedVolume(double weight, double alternativeDensityCompressed)
        {
            if (weight < 0)
            {
                throw new ArgumentOutOfRangeException("weight", "Der Wert für das Gewicht muss größer oder gleich 0 sein.");
            }
            double density = DensityCompressed;
            // Only a positive alternative replaces the stored density; 0 or a negative value falls
            // back to DensityCompressed.
            if (alternativeDensityCompressed > 0)
            {
                density = alternativeDensityCompressed;
            }
            // Inverse of ToCompressedWeight: weight 440 at density 400 gives 440 / 0.4 = 1100. A
            // density of 0 yields positive infinity, or NaN for weight 0, and throws nothing.
            return weight / (density / 1000);
        }

        /// <summary>
        /// Converts the weight into the uncompressed volume using the
        /// densities defined for the fraction
        /// </summary>
        /// <param name="weight">The weight.</param>
        /// <returns></returns>
        public double ToUncompressedVolume(double weight)
        {
            if (weight < 0)
            {
                throw new ArgumentOutOfRangeException("weight", "Der Wert für das Gewicht muss größer oder gleich 0 sein.");
            }
            // Weight 18 at DensityUncompressed 150 gives 18 / 0.15 = 120. A density of 0 gives
            // infinity or NaN instead of an exception.
            return weight / (DensityUncompressed / 1000);
        }
        public override string ToString()
        {
            // Lists and combo boxes that bind fractions without a template show this Name.
            return Name;
        }

        public int CompareTo(Fraction other)
        {
            // Orders by Name using the current culture. A null other, or a null Name on this
            // instance, throws NullReferenceException.
            return Name.CompareTo(other.Name);
        }

        public int CompareTo(object obj)
        {
            // A non-Fraction argument becomes null through "as", so it throws rather than sorting.
            return CompareTo(obj as Fraction);
        }
    }
}
