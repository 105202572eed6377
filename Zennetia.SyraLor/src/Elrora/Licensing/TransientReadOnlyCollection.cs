/*
 * An abstract CollectionBase that can be frozen. Until MakeReadOnly is called, each change hook
 * defers to the base class. Afterwards, any insert, replace, remove or clear throws
 * ExtendedLicenseException with the key E_CollectionReadOnly and the runtime type of the concrete
 * subclass.
 */
using System;
using System.Collections;
namespace Elrora.Licensing
{
    [Serializable]
    abstract class TransientReadOnlyCollection : CollectionBase
    {
        /// <summary>
        /// Only MakeReadOnly sets this flag, and no member clears it, so freezing cannot be undone.
        /// </summary>
        bool _isReadOnly;
        protected TransientReadOnlyCollection()
        {
        }

        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
        }

        /// <summary>
        /// Call this once the collection is filled, because every later change through the
        /// collection's methods is rejected.
        /// </summary>
        public void MakeReadOnly()
        {
            _isReadOnly = true;
        }

        /// <summary>
        /// CollectionBase runs this hook before inserting, so throwing here leaves the contents
        /// unchanged.
        /// </summary>
        protected override void OnInsert(int index, object value)
        {
            if (_isReadOnly)
            {
                throw new ExtendedLicenseException("E_CollectionReadOnly", new object[] { GetType() });
            }
            else
            {
                base.OnInsert(index, value);
            }
        }
        protected override void OnSet(int index, object oldValue, object value)
        {
            if (_isReadOnly)
            {
                throw new ExtendedLicenseException("E_CollectionReadOnly", new object[] { GetType() });
            }
            else
            {
                base.OnSet(index, oldValue, value);
            }
        }
        protected override void OnRemove(int index, object value)
        {
            if (_isReadOnly)
            {
                throw new ExtendedLicenseException("E_CollectionReadOnly", new object[] { GetType() });
            }
            else
            {
                base.OnRemove(index, value);
            }
        }
        /// <summary>
        /// A frozen collection throws on Clear even when it is already empty.
        /// </summary>
        protected override void OnClear()
        {
            if (_isReadOnly)
            {
                throw new ExtendedLicenseException("E_CollectionReadOnly", new object[] { GetType() });
            }
            else
            {
                base.OnClear();
            }
        }
    }
}
