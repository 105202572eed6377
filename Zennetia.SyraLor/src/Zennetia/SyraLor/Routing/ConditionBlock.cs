using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
    /// <summary>
    /// A block of a constraint condition.
    /// </summary>
    [JSONSerializable]
    public struct ConditionBlock
    {
        /// <summary>
        /// The meaning of blockValue depends on blockType, including its unit.
        /// </summary>
        [Serialize]
        public ConstraintBlockType blockType;

        [Serialize]
        public int blockValue;
    }
}
