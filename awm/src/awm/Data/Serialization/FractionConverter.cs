/*
 * Turns text into a Fraction by matching its name against a supplied collection, and turns a
 * Fraction back into text.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using zalnetec.awm.Waste;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Serialization.ValueConverters;

namespace zalnetec.awm.Data.Serialization
{
    public class FractionConverter : SerializationValueConverter
    {
        IEnumerable<Fraction> items;
        public FractionConverter(IEnumerable<Fraction> fractions, bool createIfNotFound = false)
        {
            items = fractions;
            CreateIfNotFound = createIfNotFound;
        }


        public bool CreateIfNotFound { get; set; }

        /// <summary>
        /// An exact, case-sensitive name match is tried first, and empty text then yields null.
        /// Next, with CreateIfNotFound set, a new Fraction carrying only the name is returned
        /// without being added to items, so converting the same unknown text twice gives two
        /// separate objects. Otherwise ThrowOnFail decides between an exception and null.
        /// </summary>
        protected override object ConversionImplementation(string text)
        {
            foreach (var f in items)
            {
                if (f.Name.Equals(text))
                    return f;
            }

            if (IsEmpty(text))
                return DefaultValue;

            if (CreateIfNotFound)
            {
                var frac = new Fraction();
                frac.Name = text;
                return frac;
            }

            if (ThrowOnFail)
                throw new SerializationException($"Die Fraktion {text} wurde nicht gefunden.");

           return DefaultValue;
        }

        public override object DefaultValue
        {
            get { return null; }
        }

        protected override string ToStringImplementation(object obj)
        {
            return obj.ToStringIfNotNull();
        }


    }
}
