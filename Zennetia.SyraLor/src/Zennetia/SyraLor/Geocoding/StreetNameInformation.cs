using System;
using System.Collections.Generic;
using System.Text;

namespace Zennetia.SyraLor.Internal
{
    /// <summary>
    /// A street name split into its components: prefix, type before, base name, type after and
    /// suffix ("N", "Avenue of the", "Americas", "St", "E"). A component on the prefix side keeps
    /// the separator that follows it, one on the suffix side the separator before it, so the
    /// components joined in order give the full name.
    /// </summary>
    public class StreetNameInformation
    {
        public enum NameComponent
        {
            Prefix,
            TypeBefore,
            Basename,
            TypeAfter,
            Suffix,
        }

        private const string Separator = " ";

        /// <summary>
        /// The components in the order they appear in a name.
        /// </summary>
        internal static readonly NameComponent[] OrderedComponents = new[]
        {
            NameComponent.Prefix,
            NameComponent.TypeBefore,
            NameComponent.Basename,
            NameComponent.TypeAfter,
            NameComponent.Suffix,
        };

        /// <summary>
        /// The text of each component; a missing component is empty.
        /// </summary>
        internal readonly Dictionary<NameComponent, string> NameComponents = new Dictionary<NameComponent, string>();

        public StreetNameInformation()
        {
            foreach (NameComponent component in OrderedComponents)
                NameComponents[component] = string.Empty;
        }

        public StreetNameInformation(StreetNameInformation other)
            : this()
        {
            foreach (NameComponent component in OrderedComponents)
                NameComponents[component] = other.GetNameComponent(component);
        }

        internal static bool IsPrefixComponent(NameComponent component)
        {
            return component == NameComponent.Prefix || component == NameComponent.TypeBefore;
        }

        internal static bool IsSuffixComponent(NameComponent component)
        {
            return component == NameComponent.TypeAfter || component == NameComponent.Suffix;
        }

        /// <summary>
        /// The full name: all components joined in order.
        /// </summary>
        public virtual string FullName
        {
            get
            {
                StringBuilder name = new StringBuilder();
                foreach (NameComponent component in OrderedComponents)
                    name.Append(NameComponents[component]);
                return name.ToString();
            }
        }

        public virtual string Prefix
        {
            get { return GetNameComponent(NameComponent.Prefix); }
            set { SetNameComponentWithSeparator(NameComponent.Prefix, value); }
        }

        public virtual string TypeBefore
        {
            get { return GetNameComponent(NameComponent.TypeBefore); }
            set { SetNameComponentWithSeparator(NameComponent.TypeBefore, value); }
        }

        public virtual string Basename
        {
            get { return GetNameComponent(NameComponent.Basename); }
            set { SetNameComponentWithSeparator(NameComponent.Basename, value); }
        }

        public virtual string TypeAfter
        {
            get { return GetNameComponent(NameComponent.TypeAfter); }
            set { SetNameComponentWithSeparator(NameComponent.TypeAfter, value); }
        }

        public virtual string Suffix
        {
            get { return GetNameComponent(NameComponent.Suffix); }
            set { SetNameComponentWithSeparator(NameComponent.Suffix, value); }
        }

        /// <summary>
        /// The text of a component, with its separator.
        /// </summary>
        internal string GetNameComponent(NameComponent component)
        {
            string label;
            return NameComponents.TryGetValue(component, out label) && label != null ? label : string.Empty;
        }

        /// <summary>
        /// Sets a component to the label as given.
        /// </summary>
        internal virtual void SetNameComponentPreservingSpacing(NameComponent component, string label)
        {
            NameComponents[component] = label ?? string.Empty;
        }

        /// <summary>
        /// Sets a component to the trimmed label with the separator of its side.
        /// </summary>
        internal virtual void SetNameComponentWithSeparator(NameComponent component, string label)
        {
            label = (label ?? string.Empty).Trim();
            if (label.Length > 0)
            {
                if (IsPrefixComponent(component))
                    label = label + Separator;
                else if (IsSuffixComponent(component))
                    label = Separator + label;
            }
            NameComponents[component] = label;
        }

        /// <summary>
        /// Whether all components are empty.
        /// </summary>
        internal bool IsEmpty
        {
            get
            {
                foreach (NameComponent component in OrderedComponents)
                {
                    if (GetNameComponent(component).Length > 0)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// The first component that is not empty, or Suffix if all are.
        /// </summary>
        internal NameComponent FirstNonEmptyComponent
        {
            get
            {
                foreach (NameComponent component in OrderedComponents)
                {
                    if (GetNameComponent(component).Length > 0)
                        return component;
                }
                return NameComponent.Suffix;
            }
        }

        /// <summary>
        /// A copy with the given component and all before it cleared.
        /// </summary>
        internal StreetNameInformation ClearComponentsThrough(NameComponent last)
        {
            StreetNameInformation result = new StreetNameInformation(this);
            foreach (NameComponent component in OrderedComponents)
            {
                result.NameComponents[component] = string.Empty;
                if (component == last)
                    break;
            }
            return result;
        }

        /// <summary>
        /// A copy without the first length characters of the full name.
        /// </summary>
        internal StreetNameInformation TruncateToLength(int length)
        {
            StreetNameInformation result = new StreetNameInformation(this);
            foreach (NameComponent component in OrderedComponents)
            {
                if (length <= 0)
                    break;
                string label = result.GetNameComponent(component);
                int cut = Math.Min(length, label.Length);
                result.NameComponents[component] = label.Substring(cut);
                length -= cut;
            }
            return result;
        }

        public override bool Equals(object obj)
        {
            StreetNameInformation other = obj as StreetNameInformation;
            if (other == null)
                return false;
            foreach (NameComponent component in OrderedComponents)
            {
                if (GetNameComponent(component) != other.GetNameComponent(component))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return FullName.GetHashCode();
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}
