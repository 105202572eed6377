/*
 * Base for layer-object validators. Validate first requires a non-empty name unless ValidateName
 * is false, then calls the subclass's ValidateSpecific; the name error uses the friendly name of
 * the type.
 */
using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;

namespace zalnetec.awm.Validators
{
    public abstract class LayerObjectValidator<T> : IValidator<T> where T : LayerObject
    {
        protected abstract void ValidateSpecific(T item);

        public virtual void Validate(T item)
        {
            if (ValidateName && string.IsNullOrEmpty(item.Name))
            {
                var friendlyname = typeof(T).GetFriendlyName(true, false);
                throw new ValidationException(string.Format("{0} benötigt einen Namen",friendlyname));
            }
            ValidateSpecific(item);
        }

        /// <summary>
        /// Defaults to true; subclasses that accept unnamed objects clear it in their constructors.
        /// </summary>
        public bool ValidateName { get; set; } = true;
    }
}
