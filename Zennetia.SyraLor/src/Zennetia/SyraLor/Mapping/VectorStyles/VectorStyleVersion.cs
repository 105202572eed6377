/*
 * Represents a three-part style version (spec, feature, revision) held in a System.Version, built
 * from integers, a dotted string or a JSON object with "spec", "feature" and "revision" integer
 * keys, and written back to either JSON type. Equality and ordering delegate to System.Version,
 * which compares spec first, then feature, then revision. The versioned caches key entries by Spec
 * and use these operators to keep the newest version.
 */
using System.Collections.Generic;
using Zennetia.SyraLor.Serialization;

namespace Zennetia.SyraLor.Mapping.VectorStyles
{
    [Internal.Unobfuscated]
    public class VectorStyleVersion : Serialization.IJSONSerializable
    {
        internal const string SpecJsonKey = "spec";
        internal const string FeatureJsonKey = "feature";
        internal const string RevisionJsonKey = "revision";
        
        /// <summary>
        /// The parameterless constructor leaves this null until FromJSON or Clone's initializer
        /// assigns it.
        /// </summary>
        private System.Version _version;

        public VectorStyleVersion() {}

        /// <summary>
        /// Missing parts default to zero, so new VectorStyleVersion(2) equals new
        /// VectorStyleVersion(2, 0, 0).
        /// </summary>
        public VectorStyleVersion(int specVersion)
            : this(specVersion, 0, 0)
        {}

        public VectorStyleVersion(int specVersion, int featureVersion)
            : this(specVersion, featureVersion, 0)
        {}

        public VectorStyleVersion(int specVersion, int featureVersion, int revision)
        {
            _version = new System.Version(specVersion, featureVersion, revision);
        }

        public VectorStyleVersion(JSONObject versionObj)
        {
            FromJSON(versionObj);
        }

        internal VectorStyleVersion(Nii.JSON.JSONObject versionObj)
        {
            FromJSON(new JSONObject(versionObj));
        }

        /// <summary>
        /// Uses System.Version string parsing, which throws on null, empty or non-numeric input.
        /// </summary>
        public VectorStyleVersion(string versionString)
        {
            _version = new System.Version(versionString);
        }

        public static VectorStyleVersion Parse(string versionString)
        {
            try
            {
                return new VectorStyleVersion(versionString);
            }
            catch (System.Exception)
            {
                // Any failure from the constructor is reported as a FormatException naming the
                // input string.
                throw new System.FormatException(string.Format("Could not parse version '{0}'", versionString));
            }
        }

        public static bool TryParse(string versionString, out VectorStyleVersion version)
        {
            try
            {
                version = new VectorStyleVersion(versionString);
                return true;
            }
            catch (System.Exception)
            {
                // Failure leaves version null, so callers must check the returned bool before
                // using it.
                version = null;
                return false;
            }
        }

        private void ValidateKey(JSONObject versionObj, string key)
        {
            // The value must be a boxed int; a long or double produced by a JSON parser for the
            // same number fails this check.
            if ( !versionObj.ContainsKey(key) || !(versionObj[key] is int)) 
                throw new System.ArgumentException(string.Format("Key \"{0}\" is missing or has value of invalid type", key), "versionObj");
        }

        // Accessors
        public int Spec { get { return _version.Major; } }
        public int Feature { get { return _version.Minor; } }
        public int Revision { get { return _version.Build; } }

        public string JSONName { get { return "__VectorStyleVersion"; } }

        /// <summary>
        /// Produces the same three keys as ToJSON, but as the Nii.JSON object type used by the
        /// internal constructor.
        /// </summary>
        internal Nii.JSON.JSONObject GetNiiJson() {
            var jsonDict = new Dictionary<string,object>() {
                {SpecJsonKey, Spec},
                {FeatureJsonKey, Feature},
                {RevisionJsonKey, Revision}
            };
            return new Nii.JSON.JSONObject(jsonDict);
        }

        public JSONObject ToJSON() {
            return new JSONObject
                       {
                           {SpecJsonKey, Spec},
                           {FeatureJsonKey, Feature},
                           {RevisionJsonKey, Revision}
                       };
        }

        public void FromJSON(JSONObject source)
        {
            if(source == null)
                throw new System.ArgumentNullException("source");

            ValidateKey(source, SpecJsonKey);
            ValidateKey(source, FeatureJsonKey);
            ValidateKey(source, RevisionJsonKey);
            // All three keys are validated before assignment, so a failed read leaves _version as
            // it was.
            _version = new System.Version((int)source[SpecJsonKey], (int)source[FeatureJsonKey], (int)source[RevisionJsonKey]);
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}", Spec, Feature, Revision);
        }

        public override bool Equals(object obj)
        {
            var otherVer = obj as VectorStyleVersion;

            if (otherVer == null) return false;

            // Compares the underlying System.Version values, so two separately built 2.1.0
            // instances are equal and hash alike.
            return _version.Equals(otherVer._version);
        }

        public override int GetHashCode()
        {
            return _version.GetHashCode();
        }

        public VectorStyleVersion Clone() {
            // System.Version is immutable, so sharing the instance does not link the two copies.
            return new VectorStyleVersion { _version = _version };
        }

        public static bool operator ==(VectorStyleVersion v1, VectorStyleVersion v2)
        {
            // Two nulls are equal and null never equals a non-null version; Equals is only called
            // on a non-null left side.
            if (ReferenceEquals(v1, null))
                return ReferenceEquals(v2, null);
            return v1.Equals(v2);
        }

        public static bool operator !=(VectorStyleVersion v1, VectorStyleVersion v2)
        {
            return !(v1 == v2);
        }

        /// <summary>
        /// Unlike ==, ordering rejects null on either side. Feature outranks revision: 2.1.0 &gt;
        /// 2.0.9 is true.
        /// </summary>
        public static bool operator > ( VectorStyleVersion v1, VectorStyleVersion v2 ) {
            if (ReferenceEquals(v1, null))
                throw new System.ArgumentNullException("v1");
            if (ReferenceEquals(v2, null))
                throw new System.ArgumentNullException("v2");
            return v1._version > v2._version;
        }

        public static bool operator < ( VectorStyleVersion v1, VectorStyleVersion v2 ) {
            if (ReferenceEquals(v1, null))
                throw new System.ArgumentNullException("v1");
            if (ReferenceEquals(v2, null))
                throw new System.ArgumentNullException("v2");
            return v1._version < v2._version;
        }

        /// <summary>
        /// Defined as the negation of &lt;, so it also throws on null operands.
        /// </summary>
        public static bool operator >= ( VectorStyleVersion v1, VectorStyleVersion v2 ) {
            return !(v1 < v2);
        }

        /// <summary>
        /// Defined as the negation of &gt;, so null operands throw here too.
        /// </summary>
        public static bool operator <= ( VectorStyleVersion v1, VectorStyleVersion v2 ) {
            return ! ( v1 > v2 );
        }
    }
}
