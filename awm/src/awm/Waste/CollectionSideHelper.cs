using System;
using zalnetec.awm.Transport;

namespace zalnetec.awm.Waste
{
    public static class CollectionSideHelper
    {
        /// <summary>
        /// Konvertiert die AWM-Seitenbezeichnung in die zugehörige LSI-PointBase-Variante.
        /// </summary>
        /// <param name="side">Die AWM-Seitenbezeichnung.</param>
        /// <returns>Der zugehörige LSI-PointBase-Leerungsseitentyp.</returns>
        /// <exception cref="NotSupportedException">Tritt auf, wenn der Leerungstyp nicht konvertiert werden kann.</exception>
        public static PointBaseType ConvertToPointBaseType(CollectionSide side)
        {
            // Only Rechtsseitig and Beidseitig have a counterpart. Every other value throws
            // NotSupportedException, so callers must filter or catch.
            switch (side)
            {
                case CollectionSide.Rechtsseitig:
                    return PointBaseType.RECHTSSEITIG;

                case CollectionSide.Beidseitig:
                    return PointBaseType.BEIDSEITIG;

                default:
                    throw new NotSupportedException("Der Wert " + side
                        .ToString() + " kann nicht in einen Wegpunkttyp umgewandelt werden!");
            }
        }
    }
}
