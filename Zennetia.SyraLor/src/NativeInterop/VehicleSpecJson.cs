/*
 * Converts a VehicleSpec to and from a JSONObject. ToJson writes the vehicle type, then each
 * non-const int field of VehicleSpec that is above zero, keyed by its name without the _cm or _kg
 * suffix. It also writes the non-empty load slots as a nested LoadInfo object built by
 * LoadInfoToJson. FromJson reads the type and every dimension, weight and count key by its
 * constant. It then passes the remaining top-level keys, and after them the keys inside LoadInfo,
 * to ReadLoad, which turns each key that names a LoadType into the next load slot.
 */
namespace NativeInterop
{
    using System;
    using System.Reflection;
    using Zennetia.SyraLor.Diagnostics;
    using Zennetia.SyraLor.Routing;
    using Zennetia.SyraLor.Nii.JSON;
    internal static class VehicleSpecJson
    {
        /// <summary>
        /// Each key after Type and LoadInfo is a VehicleSpec int field name with its unit suffix
        /// removed, e.g. Height_cm is stored as Height.
        /// </summary>
        internal const string RootKey = "VehicleSpec";
        internal const string TypeKey = "Type";
        internal const string LoadInfoKey = "LoadInfo";
        internal const string HeightKey = "Height";
        internal const string WidthKey = "Width";
        internal const string LengthKey = "Length";
        internal const string MaxTrailerLengthKey = "MaxTrailerLength";
        internal const string TractorLengthKey = "TractorLength";
        internal const string KingpinToLastAxleKey = "KingpinToLastAxle";
        internal const string KingpinToMiddleOfLastTandemKey = "KingpinToMiddleOfLastTandem";
        internal const string KingpinToEndKey = "KingpinToEnd";
        internal const string GrossWeightKey = "GrossWeight";
        internal const string MaxAxleWeightKey = "MaxAxleWeight";
        internal const string UnladenWeightKey = "UnladenWeight";
        internal const string MaxTandemAxleWeightKey = "MaxTandemAxleWeight";
        internal const string MaxTridemAxleWeightKey = "MaxTridemAxleWeight";
        internal const string WeightPerInchWidthOfTireKey = "WeightPerInchWidthOfTire";
        internal const string NumberOfAxlesKey = "NumberOfAxles";
        internal const string NumberOfAxlesOnTrailersKey = "NumberOfAxlesOnTrailers";
        internal const string NumberOfWheelsKey = "NumberOfWheels";
        internal const string NumberOfTrailersKey = "NumberOfTrailers";
        /// <summary>
        /// The value the readers below fall back to when a key is absent.
        /// </summary>
        internal const string DefaultValue = "0";

        /// <summary>
        /// Writes one entry per slot whose type is not None, keyed by the LoadType name and holding
        /// the amount. Empty slots are dropped, so slot positions are not kept, and a spec with no
        /// loads gives an empty object.
        /// </summary>
        internal static JSONObject LoadInfoToJson(VehicleSpec spec)
        {
            JSONObject loadNode = new JSONObject();

            LoadType type;
            uint amount;
            for (int i = 0; i < spec.LoadCount; i++)
            {
                spec.GetLoadInfo(i, out type, out amount);
                if (type != LoadType.None)
                {
                    loadNode.put(type.ToString(), amount);
                }
            }
            return loadNode;
        }
        internal static JSONObject ToJson(VehicleSpec spec)
        {
            JSONObject json = new JSONObject();
            json.put(TypeKey, spec.VehicleType.ToString());
            FieldInfo[] fields = typeof(VehicleSpec).GetFields();
            foreach (FieldInfo info in fields)
            {
                if ((info.FieldType == typeof(int)) && !info.IsLiteral)
                {
                    int amount = (int)info.GetValue(spec);
                    // Values of zero or below are left out; FromJson turns a missing key back into
                    // 0.
                    if (amount > 0)
                    {
                        // Stripping the suffix makes the key match FromJson's constants, e.g. a
                        // Height_cm of 400 is written as Height: 400.
                        json.put(info.Name.Replace("_cm", string.Empty).Replace("_kg", string.Empty), amount);
                    }
                }
            }
            // The loads are nested under LoadInfo here; FromJson reads them from there as well as
            // from the top-level keys.
            json.put(LoadInfoKey, LoadInfoToJson(spec));
            return json;
        }
        internal static VehicleSpec FromJson(JSONObject json)
        {
            VehicleSpec spec;
            spec = new VehicleSpec();
            // Type has no fallback. The name is matched against VehicleType ignoring case, and
            // Enum.Parse throws when it matches no member.
            string typeName = json.get<string>(TypeKey);
            spec.VehicleType = (VehicleType)Enum.Parse(typeof(VehicleType), typeName, true);
            // An absent key falls back to "0", so the field becomes 0; a value that is not an
            // integer string makes int.Parse throw and the whole read fails.
            spec.Height_cm = int.Parse(json.opt<string>(HeightKey, DefaultValue));
            spec.Width_cm = int.Parse(json.opt<string>(WidthKey, DefaultValue));
            spec.Length_cm = int.Parse(json.opt<string>(LengthKey, DefaultValue));
            spec.MaxTrailerLength_cm = int.Parse(json.opt<string>(MaxTrailerLengthKey, DefaultValue));
            spec.TractorLength_cm = int.Parse(json.opt<string>(TractorLengthKey, DefaultValue));
            spec.KingpinToLastAxle_cm = int.Parse(json.opt<string>(KingpinToLastAxleKey, DefaultValue));
            spec.KingpinToMiddleOfLastTandem_cm = int.Parse(json.opt<string>(KingpinToMiddleOfLastTandemKey, DefaultValue));
            spec.KingpinToEnd_cm = int.Parse(json.opt<string>(KingpinToEndKey, DefaultValue));
            spec.GrossWeight_kg = int.Parse(json.opt<string>(GrossWeightKey, DefaultValue));
            spec.MaxAxleWeight_kg = int.Parse(json.opt<string>(MaxAxleWeightKey, DefaultValue));
            spec.UnladenWeight_kg = int.Parse(json.opt<string>(UnladenWeightKey, DefaultValue));
            spec.MaxTandemAxleWeight_kg = int.Parse(json.opt<string>(MaxTandemAxleWeightKey, DefaultValue));
            spec.MaxTridemAxleWeight_kg = int.Parse(json.opt<string>(MaxTridemAxleWeightKey, DefaultValue));
            spec.WeightPerInchWidthOfTire_kg = int.Parse(json.opt<string>(WeightPerInchWidthOfTireKey, DefaultValue));
            spec.NumberOfAxles = int.Parse(json.opt<string>(NumberOfAxlesKey, DefaultValue));
            spec.NumberOfAxlesOnTrailers = int.Parse(json.opt<string>(NumberOfAxlesOnTrailersKey, DefaultValue));
            spec.NumberOfWheels = int.Parse(json.opt<string>(NumberOfWheelsKey, DefaultValue));
            spec.NumberOfTrailers = int.Parse(json.opt<string>(NumberOfTrailersKey, DefaultValue));
            // Both loops share loadSlot, so top-level loads take slots 0, 1, ... and LoadInfo
            // entries continue after them; a load named in both places fills two slots.
            int loadSlot = 0;
            foreach (string key in json.Keys)
            {
                // Only these five keys are excluded, so the other dimension, weight and count keys
                // and LoadInfo itself also reach ReadLoad, which logs and skips any that is not a
                // LoadType name.
                if ((((!key.Equals(TypeKey) && !key.Equals(HeightKey)) && (!key.Equals(WidthKey) && !key.Equals(LengthKey))) && !key.Equals(GrossWeightKey)))
                {
                    ReadLoad(ref spec, json, key, ref loadSlot);
                }
            }
            JSONObject loadNode = json.opt<JSONObject>(LoadInfoKey, null);
            if (loadNode != null)
            {
                foreach (string loadName in loadNode.Keys)
                {
                    ReadLoad(ref spec, loadNode, loadName, ref loadSlot);
                }
            }
            return spec;
        }

        /// <summary>
        /// Reads the load under the given key into the next load slot, or logs and skips a key
        /// that names no load type.
        /// </summary>
        private static void ReadLoad(ref VehicleSpec spec, JSONObject node, string key, ref int loadSlot)
        {
            LoadType type;
            try
            {
                // Matching ignores case, and Enum.Parse also accepts a numeric string, so a key
                // such as "2" maps to the LoadType with that value.
                type = (LoadType)Enum.Parse(typeof(LoadType), key, true);
            }
            catch
            {
                Log.Info(string.Format("Failed to parse attribute {0} while reading JSON VehicleSpec", key), new object[0]);
                return;
            }
            // This parse is outside the try, so a negative or non-numeric amount throws instead of
            // being skipped.
            uint amount = uint.Parse(node.opt<string>(key, DefaultValue));
            spec.SetLoadInfo(loadSlot, type, amount);
            // Only advanced after a load is stored, so skipped keys leave no gaps between slots.
            loadSlot++;
        }
    }
}
