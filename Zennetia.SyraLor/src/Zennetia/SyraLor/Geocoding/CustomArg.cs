using System;

// ReSharper disable once CheckNamespace
namespace Zennetia.SyraLor.Geocoding
{
    /// <summary>
    /// Base class for all custom args.
    /// </summary>
    [SyraLor.Internal.JSONSerializable]
    public class CustomArg
    {
        /// <summary>
        /// A public parameterless constructor lets callers build args with object initialisers and
        /// set every property afterwards.
        /// </summary>
        public CustomArg()
        {
        }

        /// <summary>
        /// The name used when setting or getting the value
        /// of this argument from the GeocodeDeviceResult.
        /// Eg, result.Arguments("offsetMeters").
        /// Must not be null.
        /// </summary>
        [SyraLor.Internal.Serialize]
        public string Name { get; set; }

        /// <summary>
        /// A description of what this parameter does.
        /// This is used by the server to generate documentation.
        /// Must not be null.
        /// </summary>
        [SyraLor.Internal.Serialize]
        public string Description { get; set; }

        /// <summary>
        /// Whether or not this parameter is required.
        /// </summary>
        [SyraLor.Internal.Serialize]
        public bool IsRequired { get; set; }

        /// <summary>
        /// The .NET Type of the value this parameter holds.
        /// This is used by the server to generate the documentation.
        /// Use .NET types such as System.Int32 and System.String.
        /// Must not be null.
        /// </summary>
        [SyraLor.Internal.Serialize]
        public Type Type { get; set; }

        internal CustomArg CloneArgWithName(string name)
        {
            // MemberwiseClone makes a shallow copy, so Description, IsRequired and Type are shared
            // with the source arg and only Name differs. The original arg is left unchanged.
            var newArg = (CustomArg)MemberwiseClone();
            newArg.Name = name;
            return newArg;
        }
    }
}
