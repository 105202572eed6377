namespace NativeInterop
{
    /// <summary>
    ///Metadata about a Supplement.
    ///</summary>
    internal interface IStyleSupplement : IStyleInfo
    {
        /// <summary>
        ///The variant name of the Supplement.
        ///</summary>
        string Variant {
            get;
        }
        
        /// <summary>
        ///A user-visible description of the Supplement.
        ///</summary>
        string Description {
            get;
        }
        
        /// <summary>
        ///Further, optional metadata.
        ///</summary>
        Zennetia.SyraLor.Mapping.VectorStyles.SupplementMetadata Metadata {
            get;
        }
    }
}
