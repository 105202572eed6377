/*
 * Holds one name string with the byte positions and lengths of its parts (prefix, type before,
 * base name, type after, suffix) as reported by native code. It fills the inherited NameComponents
 * dictionary with each part's text. The constructor copies the native name record into nameInfo,
 * deletes the native object, builds the position and length tables, then calls
 * CreateComponentNameLabels. Positions are byte offsets into the UTF-8 encoding of the name, so
 * substrings are cut from nameBytes and decoded back. GetNormalizedString separately runs a string
 * through native normalization for a file number.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Zennetia.SyraLor.IO;
using NativeInterop;

namespace Zennetia.SyraLor.Internal
{
    public class NameInformation : StreetNameInformation
    {
        /// <summary>
        /// Copy of the native name record; its hasNameInfo flag gates all component parsing.
        /// </summary>
        internal readonly GBMarshalHelper.gb_name_info nameInfo;
        private byte[] nameBytes;
        private Dictionary<NameComponent, int> componentPositions;
        private Dictionary<NameComponent, int> componentLengths;
        private string fullNameString;

        internal NameInformation(string namestr, int nameNo, uint textPos)
        {
            // Native positions count UTF-8 bytes, not chars, so the name is kept in both forms:
            // "é" is one char but two bytes.
            nameBytes = Encoding.UTF8.GetBytes(namestr);
            fullNameString = namestr;

            // The native object is needed only long enough to copy its data into nameInfo, then it
            // is deleted.
            var tptr = NativeMethods2.CreateNameInformation(nameNo, textPos);
            NativeMethods2.GetNameInfo(tptr, out nameInfo);
            NativeMethods2.DeleteNameInformation(tptr);

            // The base name's position and length come from baseLoc and baseLen, while every other
            // component's come from the mno record.
            componentPositions = new Dictionary<NameComponent,int>
            {
                { NameComponent.Prefix, (int)nameInfo.mno.prefix.pos },
                { NameComponent.TypeBefore, (int)nameInfo.mno.typBef.pos },
                { NameComponent.Basename, nameInfo.baseLoc },
                { NameComponent.TypeAfter, (int)nameInfo.mno.typAft.pos },
                { NameComponent.Suffix, (int)nameInfo.mno.suffix.pos }
            };
            componentLengths = new Dictionary<NameComponent, int>
            {
                { NameComponent.Prefix, (int)nameInfo.mno.prefix.len },
                { NameComponent.TypeBefore, (int)nameInfo.mno.typBef.len },
                { NameComponent.Basename, nameInfo.baseLen },
                { NameComponent.TypeAfter, (int)nameInfo.mno.typAft.len },
                { NameComponent.Suffix, (int)nameInfo.mno.suffix.len }
            };

            CreateComponentNameLabels();
        }

        /// <summary>
        /// Populates the NameComponents dictionary with the name components parsed by SyraLor.
        /// </summary>
        private void CreateComponentNameLabels()
        {
            // Without native detail the loop is skipped and NameComponents is left as it was.
            if (nameInfo.hasNameInfo != 0)
            {
                foreach (var comp in OrderedComponents)
                {
                    // A prefix-type component spans from its own position up to the start of the
                    // next non-empty component, so any bytes between them belong to it. For "N
                    // Main St" with prefix at 0 and base name at 2, the prefix becomes bytes 0..2,
                    // "N ".
                    if (componentLengths[comp] == 0)
                        NameComponents[comp] = string.Empty;
                    else if (IsPrefixComponent(comp))
                    {
                        // If no later component is non-empty, GetNext returns comp itself, which
                        // gives a span of zero bytes.
                        var nextNonSeperatorComponent = GetNext(comp);
                        NameComponents[comp] = GetSubstring(componentPositions[comp],
                            componentPositions[nextNonSeperatorComponent] - componentPositions[comp]);
                    }
                    else if (IsSuffixComponent(comp))
                    {
                        // Searches backward, to the nearest earlier
                        // component with a non-zero length.
                        var previousNonSeparatorComponent = GetPrevious(comp);
                        // The span runs from the end of the earlier non-empty component to this
                        // component's end. With base at 2 length 4 and suffix at 7 length 2, start
                        // is 6, lenTo is 9, and the length is 3.
                        var lenTo = componentPositions[comp] + componentLengths[comp];
                        var startPostion = componentPositions[previousNonSeparatorComponent] +
                            componentLengths[previousNonSeparatorComponent];

                        NameComponents[comp] = GetSubstring(startPostion, lenTo - startPostion);
                    }
                    else
                    {
                        // All other components take exactly their own bytes.
                        NameComponents[comp] = GetSubstring(componentPositions[comp], componentLengths[comp]);
                    }
                }
            }
        }

        /// <summary>
        /// Cuts a byte range from nameBytes and decodes it as UTF-8; start and length are byte
        /// counts taken from the native offsets.
        /// </summary>
        string GetSubstring(int start, int length)
        {
            var componentSubString = ByteString.Substring(nameBytes, start, length);
            return Encoding.UTF8.GetString(componentSubString, 0, componentSubString.Length);
        }

        /// <summary>
        /// Indicates whether detailed name component information is available.
        /// </summary>
        public bool HasDetail
        {
            get
            {
                return nameInfo.hasNameInfo != 0;
            }
        }

        NameComponent GetNext(NameComponent c)
        {
            return GetNextComponent(c, true);
        }

        NameComponent GetPrevious(NameComponent c)
        {
            return GetNextComponent(c, false);
        }

        /// <summary>
        /// Walks OrderedComponents from comp's index in the chosen direction and returns the first
        /// component with non-zero length. When none exists it returns comp itself, which the
        /// callers turn into a zero-width span.
        /// </summary>
        NameComponent GetNextComponent(NameComponent comp, bool forward)
        {
            Func<int, int> next = forward ? (Func<int, int>) (c => c + 1) : (c => c - 1);
            Predicate<int> inRange = forward ? (Predicate<int>)(c => c < OrderedComponents.Length) : (c => c >= 0);

            var currentIndex = ArrayUtils.FindIndex(OrderedComponents, c => c == comp);

            var index = next(currentIndex);
            while (inRange(index))
            {
                if (componentLengths[OrderedComponents[index]] != 0)
                    return OrderedComponents[index];
                index = next(index);
            }
            
            return comp;
        }

        public override string FullName
        {
            get
            {
                return fullNameString;
            }
        }

        public override string Prefix
        {
            set { throw new NotImplementedException(); }
        }

        public override string TypeAfter
        {
            set { throw new NotImplementedException(); }
        }

        public override string Basename
        {
            set { throw new NotImplementedException(); }
        }

        public override string TypeBefore
        {
            set { throw new NotImplementedException(); }
        }

        public override string Suffix
        {
            set { throw new NotImplementedException(); }
        }

        const int MaxPrefixSize = 256;
        /// <summary>
        /// Passes str to native code as UTF-8 together with a 256-byte output buffer, then decodes
        /// that buffer as the result. MaxPrefixSize is both the allocation size and the limit given
        /// to the native call.
        /// </summary>
        public static string GetNormalizedString(int fileNo, string str)
        {
            var source = StringUtil.ToNativeUtf8(str);
            var dest = NativeMemory.CreateWindowsData(MaxPrefixSize);

            try
            {

                NativeMethods2.GetNormalizedString(fileNo, source, dest, MaxPrefixSize);

                return StringUtil.FromNativeUtf8(dest);
            }
            finally
            {
                // Both native buffers are freed in finally, so they are released even when the
                // native call or the decoding throws.
                NativeMemory.FreeWindowsData(source);
                NativeMemory.FreeWindowsData(dest);
            }
        }

        #region Unused disabled functions

		[SuppressMessage("Microsoft.Globalization", "CA1306:SetLocaleForDataTypes", MessageId = "Zennetia.SyraLor.StreetNameComponentPositions")]
		[SuppressMessage("Microsoft.Globalization", "CA1306:SetLocaleForDataTypes", MessageId = "Zennetia.SyraLor.StreetNameComponentPositions")]
		internal override void SetNameComponentPreservingSpacing(NameComponent component, string label)
        {
            throw new NotImplementedException();
        }

		[SuppressMessage("Microsoft.Globalization", "CA1306:SetLocaleForDataTypes", MessageId = "Zennetia.SyraLor.StreetNameComponentPositions")]
        internal override void SetNameComponentWithSeparator(NameComponent component, string label)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
