/*
 * Caches reflection attribute lookups. Each overload builds a key from the target and the
 * requested attribute type. On the first miss it fills its own bounded cache from
 * GetCustomAttributes, and from then on it returns the stored array.
 */
namespace NativeInterop
{
    using System;
    using System.Reflection;
    using Zennetia.SyraLor;

    internal class AttributeCache
    {
        /// <summary>
        /// The same size limit is handed to all three caches in the constructor.
        /// </summary>
        private readonly int capacity;
        private readonly BoundedCache<Pair<Type, Type>, object[]> typeAttributes;
        private readonly BoundedCache<Pair<PropertyInfo, Type>, object[]> propertyAttributes;
        private readonly BoundedCache<Pair<MemberInfo, Type>, object[]> memberAttributes;

        internal AttributeCache(int capacity)
        {
            this.capacity = capacity;
            typeAttributes = new BoundedCache<Pair<Type, Type>, object[]>(this.capacity);
            propertyAttributes = new BoundedCache<Pair<PropertyInfo, Type>, object[]>(this.capacity);
            memberAttributes = new BoundedCache<Pair<MemberInfo, Type>, object[]>(this.capacity);
        }

        /// <summary>
        /// The inherit flag is not part of the key. For a given pair, later calls get the array
        /// computed with the first call's flag, whatever flag they pass.
        /// </summary>
        internal object[] GetCustomAttributes(Type type, Type attributeType, bool inherit)
        {
            var key = new Pair<Type, Type>(type, attributeType);
            if (!typeAttributes.ContainsKey(key))
            {
                typeAttributes.Add(key, type.GetCustomAttributes(attributeType, inherit));
            }
            return typeAttributes[key];
        }

        internal object[] GetCustomAttributes(PropertyInfo property, Type attributeType, bool inherit)
        {
            var key = new Pair<PropertyInfo, Type>(property, attributeType);
            if (!propertyAttributes.ContainsKey(key))
            {
                propertyAttributes.Add(key, property.GetCustomAttributes(attributeType, inherit));
            }
            return propertyAttributes[key];
        }

        /// <summary>
        /// A PropertyInfo whose static type is MemberInfo is handled here. Its result goes into
        /// this cache, which is separate from the property overload's cache.
        /// </summary>
        internal object[] GetCustomAttributes(MemberInfo member, Type attributeType, bool inherit)
        {
            var key = new Pair<MemberInfo, Type>(member, attributeType);
            if (!memberAttributes.ContainsKey(key))
            {
                memberAttributes.Add(key, member.GetCustomAttributes(attributeType, inherit));
            }
            return memberAttributes[key];
        }
    }
}
