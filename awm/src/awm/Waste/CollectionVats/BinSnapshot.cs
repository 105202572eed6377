/*
 * Records one change of a bin's fraction: the bin, the old and new fraction and the moment the
 * change took effect. Each setter reports the change through SetDirty before storing the value and
 * then raises a property-change notification; ToString turns the record into a German sentence.
 */
using System;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Waste.CollectionVats
{
	/// <summary>
	/// Momentaufnahme (immutable) eines Containers
	/// </summary>
	public class BinSnapshot : LayerObject
	{
		/// <summary>
		/// Unlike BinServiceInfo.ValidFrom this keeps the time of day, which ToString prints down
		/// to seconds.
		/// </summary>
		private System.DateTime validFrom;

		/// <summary>
		/// Gültigkeitszeitraum
		/// </summary>
		public System.DateTime ValidFrom
		{
			get
			{
				return this.validFrom;
			}

			set
			{
				SetDirty(this.validFrom, value);
				this.validFrom = value;

				OnPropertyChanged(nameof(ValidFrom));
			}
		}


		private CollectionVat bin;

		/// <summary>
		/// Container
		/// </summary>
		public CollectionVat Bin
		{
			get
			{
				return this.bin;
			}

			set
			{
				SetDirty(this.bin, value);
				this.bin = value;

				OnPropertyChanged(nameof(Bin));
			}
		}

        private Fraction newFraction;

		/// <summary>
		/// Neue Fraktion
		/// </summary>
		public Fraction NewFraction
		{
			get
			{
				return this.newFraction;
			}

			set
			{
				SetDirty(this.newFraction, value);
				this.newFraction = value;

				OnPropertyChanged(nameof(NewFraction));
			}
		}


        private Fraction oldFraction;

		/// <summary>
		/// Alte Fraktion
		/// </summary>
		public Fraction OldFraction
		{
			get
			{
				return this.oldFraction;
			}

			set
			{
				SetDirty(this.oldFraction, value);
				this.oldFraction = value;

				OnPropertyChanged(nameof(OldFraction));
			}
		}

		public override string ToString()
		{
			// ToStringIfNotNull keeps a missing bin or fraction from throwing here; the old
			// fraction is not part of the text.
			return $"Behälter {this.Bin.ToStringIfNotNull()} wurde am {this.validFrom:dd.MM.yyyy HH:mm:ss} auf Fraktion '{this.NewFraction.ToStringIfNotNull()}' geändert";
		}
	}
}
