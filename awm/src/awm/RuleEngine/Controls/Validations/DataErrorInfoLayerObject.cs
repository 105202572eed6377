/*
 * Base for layer objects that report validation errors through INotifyDataErrorInfo. During
 * construction, Initialize gathers the properties of the concrete type and their
 * ValidationAttribute lists into two static caches, once per type, and adds a Required check for
 * Name. It then subscribes to PropertyChanged so each changed property is validated again, and
 * validates everything once. Validating a property clears its errors and adds one message per
 * failing attribute. Messages are kept per property name, and ErrorsChanged is raised whenever
 * they change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Zalnetec.Library.Data.Layers;

namespace zalnetec.awm.RuleEngine.Controls.Validations
{
    public class DataErrorInfoLayerObject : LayerObject, INotifyDataErrorInfo
    {
        /// <summary>
        /// Keyed by concrete type and then by property name. These caches are shared by all
        /// instances, so reflection over a type runs only for its first instance.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, IReadOnlyList<ValidationAttribute>>>
            ValidationAttributesCache =
                new Dictionary<Type, Dictionary<string, IReadOnlyList<ValidationAttribute>>>();

        private static readonly Dictionary<Type, Dictionary<string, PropertyInfo>> PropertiesCache =
            new Dictionary<Type, Dictionary<string, PropertyInfo>>();

        /// <summary>
        /// Maps a property name to its messages; a key exists only while its list is non-empty,
        /// which HasErrors relies on.
        /// </summary>
        private readonly Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();

        private Type currentType;

        /// <summary>
        /// Because this calls virtual members, overrides of Initialize, Validate and
        /// NameValidationAttribute run before the body of any derived constructor.
        /// </summary>
        protected DataErrorInfoLayerObject()
        {
            Initialize();
        }
        public bool HasErrors => errors.Count > 0;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        protected virtual void OnErrorsChanged(DataErrorsChangedEventArgs args)
        {
            ErrorsChanged?.Invoke(this, args);
        }

        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName) || !errors.ContainsKey(propertyName))
            {
                // Unknown names, and null or empty ones (the entity-level request), get an empty
                // list instead of null.
                return new List<string>();
            }

            return errors[propertyName];
        }

        /// <summary>
        /// A duplicate message is ignored and does not raise ErrorsChanged. Errors are inserted at
        /// the front and warnings appended at the end, so adding warning W and then error E gives
        /// [E, W].
        /// </summary>
        public void AddError(string propertyName, string error, bool isWarning = false)
        {
            if (!errors.ContainsKey(propertyName))
            {
                errors[propertyName] = new List<string>();
            }

            if (errors[propertyName].Contains(error))
            {
                return;
            }

            if (isWarning)
            {
                errors[propertyName].Add(error);
            }
            else
            {
                errors[propertyName].Insert(0, error);
            }

            OnErrorsChanged(new DataErrorsChangedEventArgs(propertyName));
        }

        public void RemoveError(string propertyName, string error)
        {
            if (!errors.ContainsKey(propertyName) || !errors[propertyName].Contains(error))
            {
                return;
            }

            errors[propertyName].Remove(error);
            if (errors[propertyName].Count == 0)
            {
                errors.Remove(propertyName);
            }

            OnErrorsChanged(new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Unlike the two-argument overload, this raises ErrorsChanged even when the property had
        /// no errors.
        /// </summary>
        public void RemoveError(string propertyName)
        {
            if (errors.ContainsKey(propertyName))
            {
                errors.Remove(propertyName);
            }

            OnErrorsChanged(new DataErrorsChangedEventArgs(propertyName));
        }

        public virtual void Validate()
        {
            // Visits only properties that carry validation attributes, plus Name when
            // NameValidationAttribute is not null.
            foreach (var property in ValidationAttributesCache[currentType])
            {
                Validate(property.Key);
            }
        }

        public virtual void Validate(string propertyName)
        {
            if (!ValidationAttributesCache[currentType].ContainsKey(propertyName))
            {
                return;
            }

            // Clearing first leaves the property with exactly the messages of the attributes that
            // fail now; this raises ErrorsChanged even when nothing changes.
            RemoveError(propertyName);

            var value = PropertiesCache[currentType][propertyName].GetValue(this);
            foreach (var attribute in ValidationAttributesCache[currentType][propertyName])
            {
                var validationResult = attribute.GetValidationResult(value, new ValidationContext(this));
                if (validationResult != ValidationResult.Success)
                {
                    AddError(propertyName, validationResult?.ErrorMessage);
                }
            }
        }

        /// <summary>
        /// An override that returns null drops the built-in Name requirement. A new attribute is
        /// created on every access.
        /// </summary>
        protected virtual ValidationAttribute NameValidationAttribute => new RequiredAttribute()
                {ErrorMessage = "Es muss ein Name angegeben werden."};

        protected virtual void Initialize()
        {
            currentType = GetType();
            if (!ValidationAttributesCache.ContainsKey(currentType))
            {
                // Static and non-public properties are included too, so their attributes are also
                // validated.
                PropertiesCache[currentType] = currentType.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).ToDictionary(p => p.Name, p => p);
                var properties = new Dictionary<string, IReadOnlyList<ValidationAttribute>>();
                if (NameValidationAttribute != null)
                {
                    // Attributes declared on a Name property are found in the loop below and
                    // replace this entry rather than adding to it.
                    properties["Name"] = new List<ValidationAttribute>()
                    {
                        NameValidationAttribute
                    };
                }

                foreach (var property in PropertiesCache[currentType])
                {
                    var attributes = property.Value.GetCustomAttributes(true);
                    if (attributes.Any(a => a is ValidationAttribute))
                    {
                        properties[property.Key] = attributes.OfType<ValidationAttribute>().ToList();
                    }
                }
                ValidationAttributesCache[currentType] = properties;
            }
            // Fires for every property, and Validate(name) returns early for any property without
            // attributes.
            PropertyChanged += (s, e) => Validate(e.PropertyName);
            // This first pass makes HasErrors reflect the starting values; for example, a null or
            // empty Name is flagged right away by RequiredAttribute.
            Validate();
        }
    }
}
