/*
 * Declares an attribute with no members, so applying it only marks code.
 */
using System;

namespace Zennetia.SyraLor.Internal
{
    class ReleaseVersionAttribute : Attribute
    {
    }
}
