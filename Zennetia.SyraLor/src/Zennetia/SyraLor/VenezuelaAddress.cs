namespace Zennetia.SyraLor
{
    /// <summary>
    /// An address to describe a unique street location in Venezuela, including the building if known.
    /// </summary>
    [Zennetia.SyraLor.Internal.JSONSerializable]
    public class VenezuelaAddress : Address
    {
        /// <summary>
        /// The building name (postal code).
        /// </summary>
        [Zennetia.SyraLor.Internal.Serialize]
        public string Building;

        internal VenezuelaAddress(GBMarshalHelper.gb_address gba)
            : base(gba)
        {
            // Building is filled from the post_code field.
            Building = StringUtil.ReadGBString(gba.post_code);
        }

        /// <summary>
        /// Leaves Building null, for deserialization.
        /// </summary>
        public VenezuelaAddress()
        {
        }
    }
}
