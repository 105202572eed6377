/*
 * Declares the shared internal types of the NativeInterop namespace: callback delegates, small
 * integer enums, interfaces for style supplements, matrix calculation, a resource table and
 * cancellation, a latitude/longitude pair struct, and a route-cost callback. The file has no logic
 * of its own. The enums pin each member to an explicit integer, so values cast from native
 * integers map onto the same names.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Zennetia.SyraLor;
using Zennetia.SyraLor.InternalAPI.Routing;
using Zennetia.SyraLor.Mapping.VectorStyles;
using Zennetia.SyraLor.Routing;

namespace NativeInterop
{
    /// <summary>
    /// A generic two-argument function type whose result type is listed first, ahead of the
    /// argument types.
    /// </summary>
    internal delegate TResult BinaryOperation<TResult, T1, T2>(T1 arg1, T2 arg2);

    internal enum SwitchState
    {
        Off = 0,
        On = 1,
    }

    /// <summary>
    /// Adds three operations to the Name and Version from IStyleInfo. CanCombine answers with a
    /// bool and passes a text message back through its out parameter. Combine takes a list of
    /// IStyleSupplement and returns a new IMapStyleSupplement. WriteResponse writes to a System.Web
    /// HttpResponse.
    /// </summary>
    internal interface IMapStyleSupplement : IStyleInfo
    {
        bool CanCombine(IStyleSupplement supplement, out string message);
        IMapStyleSupplement Combine(List<IStyleSupplement> supplements);
        void WriteResponse(HttpResponse response);
    }

    internal enum Priority
    {
        Low = 0,
        Normal = 1,
        High = 2,
    }

    internal enum Stage
    {
        Stage0 = 0,
        Stage1 = 1,
        Stage2 = 2,
        Stage3 = 3,
        Stage4 = 4,
        Stage5 = 5,
        Stage6 = 6,
        Stage7 = 7,
    }

    internal enum Toggle
    {
        Disabled = 0,
        Enabled = 1,
    }

    internal delegate void PixelBlendCallback(int source, int target, int alpha, int mode);

    internal interface IStyleInfo
    {
        string Name { get; }
        VectorStyleVersion Version { get; }
    }

    /// <summary>
    /// Bounds a byte's range while using ushort as the underlying type, so Maximum still converts
    /// to a byte without loss.
    /// </summary>
    internal enum ByteRange : ushort
    {
        Minimum = 0,
        Maximum = 255,
    }

    internal enum RepositoryDataKind
    {
        Mode0 = 0,
        Mode1 = 1,
        Truck = 2,
        RoadEdits = 3,
        TimeZones = 4,
        PointAddresses = 5,
        Mode6 = 6,
    }

    internal enum DetailLevel
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,

        /// <summary>A name matches when it starts with the searched text (same as Level1).</summary>
        PartialMatch = Level1,

        /// <summary>
        /// Set beside PartialMatch when no name is searched, so the country is not narrowed by
        /// name (same as Level2; PartialMatch | LeaveCountryOpen is Level3, which matches all).
        /// </summary>
        LeaveCountryOpen = Level2,
    }

    /// <summary>
    /// The SQLite result codes (SQLITE_OK, SQLITE_ERROR, ... SQLITE_NOTADB, SQLITE_ROW, SQLITE_DONE).
    /// </summary>
    internal enum ErrorCode
    {
        Ok = 0,
        Error = 1,
        Internal = 2,
        Perm = 3,
        Abort = 4,
        Busy = 5,
        Locked = 6,
        NoMem = 7,
        ReadOnly = 8,
        Interrupt = 9,
        IOErr = 10,
        Corrupt = 11,
        NotFound = 12,
        Full = 13,
        CantOpen = 14,
        Protocol = 15,
        Empty = 16,
        Schema = 17,
        TooBig = 18,
        Constraint = 19,
        Mismatch = 20,
        Misuse = 21,
        NoLfs = 22,
        Auth = 23,
        Format = 24,
        Range = 25,
        NotADb = 26,
        Row = 100,
        Done = 101,
    }

    internal enum Flag2
    {
        Clear = 0,
        Set = 1,
    }

    /// <summary>
    /// Joins the IRowCalculator and ITaskController contracts and adds a pair of events that carry
    /// MatrixEventArgs.
    /// </summary>
    internal interface IMatrixCalculator : IRowCalculator, ITaskController
    {
        event EventHandler<MatrixEventArgs> MatrixCalculated;
        event EventHandler<MatrixEventArgs> MatrixCalculating;
    }

    internal enum Phase
    {
        Phase0 = 0,
        Phase1 = 1,
        Phase2 = 2,
        Phase3 = 3,
        Phase4 = 4,
    }

    /// <summary>
    /// NextId, Register and Lookup all key on the same uint id. Lookup also takes a name and a
    /// LoginHandler and returns an ActivityRecord.
    /// </summary>
    internal interface IResourceTable
    {
        uint NextId();
        void Register(uint id, LoginRequest request);
        ActivityRecord Lookup(uint id, string name, LoginHandler handler);
        void Reset();
    }

    internal enum Choice
    {
        First = 0,
        Second = 1,
    }

    internal delegate void IntCallback(int value);

    internal enum Step
    {
        Step0 = 0,
        Step1 = 1,
        Step2 = 2,
        Step3 = 3,
        Step4 = 4,
        Step5 = 5,
        Step6 = 6,
        Step7 = 7,
        Step8 = 8,
        Step9 = 9,
        Step10 = 10,
        /// <summary>
        /// Shares the value 3 with Step3, so both names compare equal. Enum.ToString on 3 may
        /// return either name.
        /// </summary>
        Step3Alias = 3,
    }

    internal enum Progress
    {
        Unit = 0,
        StreetNumber = 1,
        CrossStreet = 2,
        StreetName = 3,
        Other = 4,
        Postcode = 5,
    }

    internal delegate void RenderCallback(RenderMode mode, IntPtr data);

    /// <summary>
    /// Exposes only a read-only flag, so holders can poll for cancellation but cannot request it.
    /// </summary>
    internal interface ICancellationSignal
    {
        bool IsCancellationRequested { get; }
    }

    internal enum Rank
    {
        Rank0 = 0,
        Rank1 = 1,
        Rank2 = 2,
        Rank3 = 3,
        Rank4 = 4,
        Rank5 = 5,
        Rank6 = 6,
        Rank7 = 7,
        Rank8 = 8,
    }

    internal enum Availability
    {
        Unavailable = 0,
        Available = 1,
    }

    /// <summary>
    /// A mutable value type with public fields, so assigning it copies both endpoints.
    /// </summary>
    internal struct LatLonSpan
    {
        public LatLon Start;
        public LatLon End;
    }

    internal interface IContractionHierarchySettings
    {
        string ContractionHierarchyServerHostName { get; set; }
        int ContractionHierarchyServerPort { get; set; }
    }

    /// <summary>
    /// linkCost is passed by ref, so the callback can overwrite the cost it was given.
    /// cumulativeCost, flags and the other arguments arrive by value or as raw pointers.
    /// </summary>
    [TypeName("RouteCustomEval")]
    internal delegate void RouteCustomEvalCallback(LatLon LinkStart, LatLon LinkEnd, float length, IntPtr flags,
        IntPtr lastFlags, ulong link_id, LinkCost cumulativeCost, ref LinkCost linkCost, FeatureInfo streetOffset,
        uint linkNo, long ctime, int timezone, IntPtr userObj);
}
