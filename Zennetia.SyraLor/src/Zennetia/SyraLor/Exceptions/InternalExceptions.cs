/*
 * Numbers internal error conditions, grouped into regions, starting at 1000; each later member
 * takes the previous value plus one.
 */
using System;

namespace Zennetia.SyraLor.Exceptions
{
    [Serializable]
    internal enum InternalExceptions
    {
        #region gbroutingmatrix.cpp
        /// <summary>
        /// Sets the base of the sequence, so every code in this enum is 1000 or more.
        /// </summary>
        MultiThreadMatrixOddNumberOfStops = 1000,
        #endregion

        #region Elrora.cpp
        /// <summary>
        /// Explicit restart at 1001 right after 1000; the following Elrora entries take 1002 onward.
        /// </summary>
        ElroraActivatingError = 1001,
        ElroraMakeSerialNumberError,
        ElroraRetrieveBuffSizeError,
        ElroraGetAdapterInfoError,
        ElroraE_AllowedAlreadySet,
        ElroraE_VersionOrder,
        ElroraRadixInvalid,
        ElroraJacobiDefinedOnlyForOddInt,
        ElroraArgumentMustBeOdd,
        #endregion

        #region SimpleJSONSerializer.cs
        /// <summary>
        /// Continues straight after ElroraArgumentMustBeOdd (1009), so this is 1010 and
        /// JSONStreamNotWritable is 1019.
        /// </summary>
        JSONNewObjectNotExpected,
        JSONWriteEndObjectButNotObject,
        JSONNewArrayNotExpected,
        JSONMemberNotExpected,
        JSONWriteEndArrayButNotArray,
        JSONIdentifierNotExpected,
        JSONIdentifierAlreadyWritten,
        JSONIDRefNotExpected,
        JSONValueNotExpected,
        JSONStreamNotWritable,
        #endregion

        #region RouteDataQuery.cs
        /// <summary>
        /// Takes 1020, so PrimitiveValueCannotBeSerialized is 1021 and the two Auth entries are
        /// 1022 and 1023.
        /// </summary>
        RouteNonExistantRouteGuid,
        #endregion

        #region DynamicCachingBase.cs
        PrimitiveValueCannotBeSerialized,
        #endregion

        #region Auth.cs
        AuthBadUsername,
        AuthBadIPRangeMask,
        #endregion

        #region gbunsupported.cpp
        GPSDevicePointerNotValid,
        AttemptedToFreeNullPointer,
        DestinationPointNotOnLink,
        OriginPointNotOnLink,
        InvalidToOrFromPoint,
        CannotDetermineLegality,
        #endregion

        #region ExternalImageFactory.cs
        InvalidWmsRequest,
        InvalidTileRequestType,
        #endregion

        #region TileRequest.cs
        TileRequestError,
        #endregion

        /// <summary>
        /// Lies outside any region and ends the sequence at 1033; inserting a member above
        /// renumbers every member after it.
        /// </summary>
        DirectionsAngleNotNormalized,
    }
}
