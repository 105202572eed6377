/*
 * Reads and writes Euroclass values as text for serialization. The digits 0 to 5 and "EEV" map to
 * their named classes, and writing produces either "EEV" or the class's numeric enum value.
 */
using zalnetec.awm.Vehicles;
using System;
using Zennetia.SyraLor;

namespace zalnetec.awm.Data.Serialization
{
    public class EuroclassConverter : Zalnetec.Library.Serialization.ValueConverters.SerializationValueConverter
    {
        protected override object ConversionImplementation(string text)
        {
            switch (text)
            {
                case "0":
                    return Euroclass.Get(EuroclassName.Euro0);
                case "1":
                    return Euroclass.Get(EuroclassName.Euro1);
                case "2":
                    return Euroclass.Get(EuroclassName.Euro2);
                case "3":
                    return Euroclass.Get(EuroclassName.Euro3);
                case "4":
                    return Euroclass.Get(EuroclassName.Euro4);
                case "5":
                    return Euroclass.Get(EuroclassName.Euro5);
                case "EEV":
                    return Euroclass.Get(EuroclassName.EEV);
                default:
                    // Other text is tried as an enum name or number. If that fails, ThrowOnFail
                    // chooses between a SerializationException and DefaultValue, which is Euro0.
                    EuroclassName name = EuroclassName.Euro0;
                    if (Enum.TryParse(text, out name))
                        return Euroclass.Get(name);
                    if (ThrowOnFail)
                        throw new System.Runtime.Serialization.SerializationException(string.Format("Der Wert {0} ist keine gültige Euroklasse.", text));
                    else
                        return DefaultValue;
            }

        }

        public override object DefaultValue
        {
            get
            {
               return Euroclass.Get(EuroclassName.Euro0);
            }
        }

        protected override string ToStringImplementation(object obj)
        {
            Euroclass value = (Euroclass)obj;
            // EEV is written by name, so reading it back goes through the "EEV" case rather than a
            // numeric one.
            if (value.Name == EuroclassName.EEV)
                return "EEV";

            // All other classes are written as their integer enum value, which the read side
            // matches either by its cases or by Enum.TryParse.
            return ((int)value.Name).ToString();
        }
    }
}
