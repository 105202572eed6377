/*
 * Abstract base for line-shaped map objects, adding a length query with unit and altitude flag.
 */
using System;
using Zennetia.SyraLor;

namespace zalnetec.awm.Gis
{
    [Serializable]
    public abstract class LineObject : GisObject
    {
        public abstract double GetLength(DistanceUnit unit = DistanceUnit.Meters, bool considerAltitude = false);
    }
}
