namespace Zennetia.SyraLor.InternalAPI.Routing
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Runtime.Remoting.Messaging;
	using System.Threading;
	using NativeInterop;
	using Zennetia.SyraLor.Diagnostics;
	using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;
	using Zennetia.SyraLor.Repositories;
	using Zennetia.SyraLor.Routing;
	using Zennetia.SyraLor.Util;

    /// <summary>
    ///   <para>This object is used to create routing matrixes.</para>
    /// </summary>
    public class FastRouteMatrix : IRouteMatrix, IDisposable, IMatrixCalculator, IRowCalculator, ITaskController, IRouteMatrixAPI
    {
        #region Declarations

        /// <summary>
        /// One logger shared by every instance; errors from file access and from asynchronous event
        /// completion are reported through it.
        /// </summary>
        private static readonly ILogger log = Log.WithCategory("FastRouteMatrix");
        /// <summary>
        /// Static, so row processing, completion handling and MatrixCalculating raising are
        /// serialized across every FastRouteMatrix in the process, not just within one instance.
        /// </summary>
        private static readonly object MatrixLocker = new object();
        /// <summary>
        /// Default order tried by CreateMatrix: load the saved file first, then the server, then
        /// local multi-threaded calculation. Instances share this array by reference until
        /// FallbackOrder is set.
        /// </summary>
        private static RouteMatrixType[] DefaultFallbackOrder = new RouteMatrixType[] { RouteMatrixType.FileMatrix, RouteMatrixType.ContractionHierarchyMatrix, RouteMatrixType.MultiThreadMatrix };

        /// <summary>
        /// Placeholder for distance cells that have no computed value; ClampDistanceIfNecessary
        /// lowers it to MaxDistance once that is set.
        /// </summary>
        public const double EmptyDistance = 4294967294;
        /// <summary>
        /// Placeholder for time cells with no value; ClampTimeIfNecessary lowers it to MaxTime
        /// converted to seconds once that is set.
        /// </summary>
        public const double EmptyTime = float.MaxValue;
        /// <summary>
        /// Placeholder penalty code for cells with no value; file-backed rows also get it because
        /// the file holds no penalties.
        /// </summary>
        public const uint EmptyPenalty = uint.MaxValue;

        /// <summary>
        /// Slot i of the matrix is stops[i]; new locations are appended, so existing slot numbers
        /// never move when stops are added.
        /// </summary>
        private RouteStop[] stops = new RouteStop[0];
        /// <summary>
        /// Version byte written first into the persisted state file; ReadMatrixState rejects a file
        /// whose first byte differs, forcing recalculation.
        /// </summary>
        private readonly int _serializationOrdinal = 2;
        private RoutingStrategy _strategy;
        /// <summary>
        /// Values below 1 are replaced with the processor count when the multi-threaded worker is
        /// created.
        /// </summary>
        private int numThreads = Environment.ProcessorCount;
        private LinkCost _maxCost = LinkCost.Infinite;
        /// <summary>
        /// Int32.MaxValue means "not set"; any other value makes the contraction-hierarchy type
        /// refuse to build.
        /// </summary>
        private int _maxStops = Int32.MaxValue;
        /// <summary>
        /// Empty means no journal; a non-empty value makes the contraction-hierarchy type refuse to
        /// build and is otherwise passed to the multi-threaded worker.
        /// </summary>
        private string _jourFile = string.Empty;
        private string _chServer;
        private int _chServerPort;
        /// <summary>
        /// Holds the name including the ".gb" suffix added by the FileName setter; empty means the
        /// matrix has no file backing, which disables the FileMatrix type and every file read and
        /// write.
        /// </summary>
        private volatile string _fileName = string.Empty;
        private string _path = string.Empty;
        /// <summary>
        /// Passed to MultiThreadMatrixWorker as its split threshold and exposed through
        /// SymmetryThreshold.
        /// </summary>
        private float _splitThreshold = 15000f;
        private double _addRecalculateThreshold = 0.03f;
        /// <summary>
        /// Infinity means no clamping; once MaxDistance is set, every stored distance is capped at
        /// this value.
        /// </summary>
        protected double _maxDistance = double.PositiveInfinity;
        /// <summary>
        /// Held in minutes, because ClampTimeIfNecessary multiplies it by 60 before comparing with
        /// times in seconds; infinity means no clamping.
        /// </summary>
        protected double _maxTime = double.PositiveInfinity;
        /// <summary>
        /// DateTime.MaxValue is the "not set" marker that the contraction-hierarchy checks test
        /// against.
        /// </summary>
        private DateTime _currentTime = DateTime.MaxValue;
        private bool _obeyConstraints;
        /// <summary>
        /// Forwarded unchanged to the multi-threaded worker; null asks for values between all
        /// locations.
        /// </summary>
        private LatLon[] _locationsToCalculate;
        /// <summary>key: location, value: index in new matrix</summary>
        protected Dictionary<LatLon, int> _locations = new Dictionary<LatLon, int>();
        /// <summary>
        /// Rows indexed [fromSlot][toSlot] in seconds; sized and filled only when
        /// _keepMatrixInMemory is true, otherwise they stay empty.
        /// </summary>
        private double[][] _times = new double[0][];
        /// <summary>
        /// Distance rows indexed [fromSlot][toSlot]; sized by ResizeDistanceAndTimeMatrix only in
        /// memory mode.
        /// </summary>
        private double[][] _distances = new double[0][];
        /// <summary>
        /// Penalty code rows indexed [fromSlot][toSlot]; filled only when CostType.Penalty is among
        /// the cost types and memory mode is on.
        /// </summary>
        private uint[][] _penalties = new uint[0][];
        /// <summary>
        /// When true and the multi-threaded type is built, the whole in-memory state is saved to
        /// and reused from a hash-named file.
        /// </summary>
        private bool persist;
        /// <summary>
        /// Volatile because it is read on the factory thread started by the async entry points.
        /// </summary>
        private volatile bool _keepMatrixInMemory;
        /// <summary>
        /// Passed to both calculators and to the temporary file; ExtraSettings and
        /// AvoidResidentialStreets change its VehicleType in place.
        /// </summary>
        private VehicleSpec _vehicleSpec;
        /// <summary>
        /// Parallel to stops: partition[i] is the partition number of slot i.
        /// </summary>
        private int[] partition = new int[0];
        /// <summary>
        /// While a partition is being calculated, maps the calculator's row and column index to the
        /// matrix slot; CopyTriangle depends on it and it is null between passes.
        /// </summary>
        private List<int> _stopSlots;
        /// <summary>
        /// Penalty is absent by default, so Penalties throws unless the constructor receives a list
        /// that includes it.
        /// </summary>
        private List<CostType> _costTypes = new List<CostType> { CostType.Distance, CostType.Time, CostType.Abstract };  
        private bool _disposed;
        /// <summary>
        /// Set by the entry point that started the work; when true, events are raised through
        /// BeginInvoke instead of direct calls.
        /// </summary>
        private bool async;
        /// <summary>
        /// Inclusive range of slots treated as new in the current pass; rows or columns inside it
        /// take calculated values, all others keep what was stored.
        /// </summary>
        private volatile uint startSlot;
        private volatile uint endSlot;
        /// <summary>
        /// Incremented once per processed row and reset for each fallback attempt;
        /// AddStatusPercentage divides it by the range width.
        /// </summary>
        private volatile uint rowCounter;
        /// <summary>
        /// The calculator for the current pass; OnMatrixCalculated clears it and Cancel forwards to
        /// it.
        /// </summary>
        private IRowCalculatorHost _fastRouteMatrix;
        /// <summary>
        /// Temporary file that receives rows as they arrive when values are not kept in memory; it
        /// is copied to the final path and deleted on completion.
        /// </summary>
        private MatrixFile _vmatrix;
        private RouteMatrixType[] _fallbackOrder = DefaultFallbackOrder;
        /// <summary>
        /// Turns penalty codes into factors; it stays the null implementation unless
        /// GetPenaltyTranscoder receives one from the server.
        /// </summary>
        private IPenaltyTranscoder penaltyTranscoder = new NullPenaltyTranscoder();

        public event EventHandler<RowCalculatedEventArgs> RowCalculated;

        public event EventHandler<MatrixEventArgs> MatrixCalculated;

        public event EventHandler<MatrixEventArgs> MatrixCalculating;

        /// <summary>
        /// Its default value also serves as the "not yet initialized" marker checked by
        /// OnPropertySet and OnMatrixCalculated.
        /// </summary>
        private RouteMatrixType _type;

        /// <summary>
        /// Busy for the duration of CreateMatrix; a second CreateMatrix while Busy throws
        /// FastRouteMatrixIsBusyException.
        /// </summary>
        private RouteMatrixState _state = RouteMatrixState.Ready;

        #endregion


        /// <summary>
        ///  Allows an explicit order of route matrix fallback.
        ///  Attempts create one matrix type before falling back to another.
        /// </summary>
        public RouteMatrixType[] FallbackOrder
        {
            // Unlike most setters this has no OnPropertySet guard, and the array is kept by
            // reference, so later changes to the caller's array affect the next creation.
            set
            {
                _fallbackOrder = value;
            }
        }

        /// <summary>Indicates the current matrix type.</summary>
        public RouteMatrixType MatrixType { get { return _type; } }

        /// <summary>
        /// Busy while CreateMatrix runs, Ready before and after, including after failures.
        /// </summary>
        public RouteMatrixState MatrixState { get { return _state; } }

        /// <summary>Proportion (Size / 2) for partial updates to be applied. After reaching this mark full matrix will be recalculated</summary>
        public float SymmetryThreshold
        {
            // Backed by the split threshold that CreateMatrix passes to MultiThreadMatrixWorker;
            // it has no initialization guard.
            get { return _splitThreshold; }
            set { _splitThreshold = value; }
        }

        /// <summary>Proportion of the current matrix which can be added to new matrix before full recalculation is triggered</summary>
        public double AddingRebuildThreshold
        {
            get { return _addRecalculateThreshold; }
            set { _addRecalculateThreshold = value; }
        }

        /// <summary>Sets the path where should <see cref="FastRouteMatrix">RouteMatrix</see> store its file.</summary>
        /// <seealso cref="FileName" />
        public string Path
        {
            set
            {
                // OnPropertySet throws InvalidOperationException once _type has left its default
                // value, so the path must be set before creation.
                OnPropertySet("Path");

                _path = value;
            }
        }

        /// <summary>Enables storage of matrix values in memory.</summary>
        /// <seealso cref="T:Zennetia.SyraLor.FastRouteMatrix">RouteMatrix Class</seealso>
        /// <seealso cref="T:Zennetia.SyraLor.Routing.LinkCost">LinkCost Enumeration</seealso>
        /// <seealso cref="M:Zennetia.SyraLor.FastRouteMatrix.Create">Create Method</seealso>
        /// <seealso cref="Strategy">Strategy Property</seealso>
        /// <seealso cref="MaxCost">MaxCost Property</seealso>
        /// <seealso cref="MaxStops">MaxStops Property</seealso>
        /// <seealso cref="JournalFileName">JournalFileName Property</seealso>
        /// <seealso cref="FileName">FileName Property</seealso>
        /// <seealso cref="Path">Path Property</seealso>
        /// <seealso cref="NumThreads">NumThreads Property</seealso>
        /// <seealso cref="SplitThreshold">SplitThreshold Property</seealso>
        /// <seealso cref="CurrentTime">CurrentTime Property</seealso>
        /// <seealso cref="ObeyConstraints">ObeyConstraints Property</seealso>
        public bool KeepInMemory
        {
            set
            {
                OnPropertySet("KeepInMemory");

                // Decides where rows go: in-memory arrays when true, otherwise the temporary file
                // and the FileName target.
                _keepMatrixInMemory = value;
            }
        }

        /// <summary>
        ///   Sets FileName where matrix should store its file in.
        ///   If path leads to an existing file, then matrix will load this file.
        /// </summary>
        /// <seealso cref="T:Zennetia.SyraLor.FastRouteMatrix">RouteMatrix Class</seealso>
        /// <seealso cref="F:Zennetia.SyraLor.Routing.LinkCost">LinkCost Enumeration</seealso>
        /// <seealso cref="M:Zennetia.SyraLor.FastRouteMatrix.Create">Create Method</seealso>
        /// <seealso cref="Strategy">Strategy Property</seealso>
        /// <seealso cref="MaxCost">MaxCost Property</seealso>
        /// <seealso cref="MaxStops">MaxStops Property</seealso>
        /// <seealso cref="JournalFileName">JournalFileName Property</seealso>
        /// <seealso cref="Path">Path Property</seealso>
        /// <seealso cref="KeepInMemory">KeepInMemory Property</seealso>
        /// <seealso cref="NumThreads">NumThreads Property</seealso>
        /// <seealso cref="SplitThreshold">SplitThreshold Property</seealso>
        /// <seealso cref="CurrentTime">CurrentTime Property</seealso>
        /// <seealso cref="ObeyConstraints">ObeyConstraints Property</seealso>
        public string FileName
        {
            set
            {
                OnPropertySet("FileName");

                _fileName = value;

                if (!string.IsNullOrEmpty(_fileName))
                {
                    // Example: setting "depot" stores "depot.gb"; null or empty is stored as given
                    // and turns off all file handling.
                    _fileName += ".gb";
                }
            }
        }

        /// <summary>Gets the stops for the matrix to be calculated.</summary>
        /// <seealso cref="LocationsToCalculate" />
        public RouteStop[] Stops { get { return stops; } }

        /// <summary>
        ///   Sets the currentTime to be used when computing routes if time-dependent roads are required.
        ///   If this value isn't set, matrix will default to using non time-dependent roads.
        /// </summary>
        /// <seealso cref="T:Zennetia.SyraLor.FastRouteMatrix">RouteMatrix Class</seealso>
        /// <seealso cref="F:Zennetia.SyraLor.Routing.LinkCost">LinkCost Enumeration</seealso>
        /// <seealso cref="M:Zennetia.SyraLor.FastRouteMatrix.Create">Create Method</seealso>
        /// <seealso cref="Strategy">Strategy Property</seealso>
        /// <seealso cref="MaxCost">MaxCost Property</seealso>
        /// <seealso cref="MaxStops">MaxStops Property</seealso>
        /// <seealso cref="JournalFileName">JournalFileName Property</seealso>
        /// <seealso cref="FileName">FileName Property</seealso>
        /// <seealso cref="Path">Path Property</seealso>
        /// <seealso cref="KeepInMemory">KeepInMemory Property</seealso>
        /// <seealso cref="NumThreads">NumThreads Property</seealso>
        /// <seealso cref="SplitThreshold">SplitThreshold Property</seealso>
        /// <seealso cref="ObeyConstraints">ObeyConstraints Property</seealso>
        public DateTime CurrentTime
        {
            set
            {
                OnPropertySet("CurrentTime");

                // Leaving the default keeps the contraction-hierarchy type available; any other
                // value rules it out.
                _currentTime = value;
            }
        }

        /// <summary>
        ///   Sets opioin, whether mobile constraints should be ignored when calculating matrix.
        ///   If is set to true, then constraints like vehicle and profile time constraints, mobile cluster constraints will
        ///   be ignored.
        /// </summary>
        /// <seealso cref="T:Zennetia.SyraLor.FastRouteMatrix">RouteMatrix Class</seealso>
        /// <seealso cref="F:Zennetia.SyraLor.Routing.LinkCost">LinkCost Enumeration</seealso>
        /// <seealso cref="M:Zennetia.SyraLor.FastRouteMatrix.Create">Create Method</seealso>
        /// <seealso cref="Strategy">Strategy Property</seealso>
        /// <seealso cref="MaxCost">MaxCost Property</seealso>
        /// <seealso cref="MaxStops">MaxStops Property</seealso>
        /// <seealso cref="JournalFileName">JournalFileName Property</seealso>
        /// <seealso cref="FileName">FileName Property</seealso>
        /// <seealso cref="Path">Path Property</seealso>
        /// <seealso cref="KeepInMemory">KeepInMemory Property</seealso>
        /// <seealso cref="NumThreads">NumThreads Property</seealso>
        /// <seealso cref="SplitThreshold">SplitThreshold Property</seealso>
        /// <seealso cref="CurrentTime">CurrentTime Property</seealso>
        public bool ObeyConstraints
        {
            set
            {
                OnPropertySet("ObeyConstraints");

                // When true, the contraction-hierarchy type refuses to build; the value is also
                // passed to the multi-threaded worker.
                _obeyConstraints = value;
            }
        }

        /// <summary>
        /// Sets an array of LatLons, for which matrix should calculate times/distances/penalties.
        /// 
        /// If LocationsToCalculate is set to null or not set at all, then all matrix values will be calculated for all LatLons,
        /// in the stops collection.
        /// </summary>
        /// <seealso cref="Stops">Stops Property</seealso>
        public LatLon[] LocationsToCalculate
        {
            set
            {
                OnPropertySet("LocationsToCalculate");
                // Guarded like the other configuration setters; the array is stored by reference.
                _locationsToCalculate = value;
            }
        }

        /// <summary>Gets or sets approach, that the route matrix should use to calculate route for stops.</summary>
        public RoutingStrategy Strategy
        {
            get { return _strategy; }
            set
            {
                OnPropertySet("Strategy");

                // Null is allowed: CreateMatrix and GetPenaltyTranscoder fall back to a new
                // RoutingStrategyFastest.
                _strategy = value;
            }
        }

        public uint MaxDistance
        {
            // The getter caps at uint.MaxValue so the default infinity can be converted; the
            // setter takes a uint, so any assignment turns clamping on.
            get { return Convert.ToUInt32(Math.Min(_maxDistance, Convert.ToDouble(EmptyPenalty))); }
            set { _maxDistance = value; }
        }

        public float MaxTime
        {
            // Value in minutes; the default infinity is reported as float.MaxValue.
            get { return Convert.ToSingle(Math.Min(_maxTime, Convert.ToDouble(float.MaxValue))); }
            set { _maxTime = value; }
        }

        [Obsolete("Please set the CustomRoutingAccessKeys on the RoutingStrategy instead.")]
        public string[] CustomRoutingAccessKeys
        {
            // Both accessors go through Strategy, so Strategy must be set first or they fail with
            // a null dereference.
            get { return ArrayUtils.ToArray<string>(Strategy.CustomRoutingAccessKeys); }
            set { Strategy.CustomRoutingAccessKeys = new Set<string>(value); }
        }

        public FastRouteMatrixSettings ExtraSettings
        {
            get
            {
                var fastRouteMatrixSettings = new FastRouteMatrixSettings();
                // The only setting carried is derived from the vehicle type, so a StraightTruck
                // vehicle reports residential-street avoidance.
                fastRouteMatrixSettings.HasAvoidResidentialStreets = VehicleSpec.VehicleType == VehicleType.StraightTruck;
                return fastRouteMatrixSettings;
            }

            // Private; PopulateStopsWithFileMatrix uses it to apply the settings stored with a
            // loaded file.
            private set
            {
                if(value.HasAvoidResidentialStreets)
                {
                    _vehicleSpec.VehicleType = VehicleType.StraightTruck;
                }
                else if(VehicleSpec.VehicleType == VehicleType.StraightTruck)
                {
                    // Resets only a StraightTruck back to Default, so other vehicle types survive
                    // a false setting.
                    _vehicleSpec.VehicleType = VehicleType.Default;
                }
            }
        }

        /// <summary>
        /// Indicates of the route matrix should avoid residential streets.
        /// </summary>
        public bool AvoidResidentialStreets
        {
            get
            {
                // Same mapping as ExtraSettings, but this setter has no OnPropertySet guard,
                // unlike VehicleSpec.
                return VehicleSpec.VehicleType == VehicleType.StraightTruck;
            }

            set
            {
                if(value)
                {
                    _vehicleSpec.VehicleType = VehicleType.StraightTruck;
                }
                else if(VehicleSpec.VehicleType == VehicleType.StraightTruck)
                {
                    _vehicleSpec.VehicleType = VehicleType.Default;
                }
            }
        }

        public VehicleSpec VehicleSpec
        {
            get { return _vehicleSpec; }
            set
            {
                // Guarded, so the vehicle must be chosen before creation.
                OnPropertySet("VehicleSpec");

                _vehicleSpec = value;
            }
        }
        
        /// <summary>Gets or sets server name, which should be used, to calculate matrix.</summary>
        public string ChServer
        {
            // Required by the contraction-hierarchy type and by GetPenaltyTranscoder; not guarded,
            // so it can change after initialization.
            get { return _chServer; }
            set { _chServer = value; }
        }

        /// <summary>
        ///   Gets or sets server port which <see cref="T:Zennetia.SyraLor.FastRouteMatrix">RouteMatrix</see> should
        ///   use to connect to. See <see cref="ChServer" />.
        /// </summary>
        /// <seealso cref="T:Zennetia.SyraLor.FastRouteMatrix">RouteMatrix Class</seealso>
        /// <seealso cref="Strategy">Strategy Property</seealso>
        /// <seealso cref="MaxCost">MaxCost Property</seealso>
        /// <seealso cref="MaxStops">MaxStops Property</seealso>
        /// <seealso cref="JournalFileName">JournalFileName Property</seealso>
        /// <seealso cref="FileName">FileName Property</seealso>
        /// <seealso cref="Path">Path Property</seealso>
        /// <seealso cref="KeepInMemory">KeepInMemory Property</seealso>
        /// <seealso cref="NumThreads">NumThreads Property</seealso>
        /// <seealso cref="SplitThreshold">SplitThreshold Property</seealso>
        /// <seealso cref="CurrentTime">CurrentTime Property</seealso>
        /// <seealso cref="ObeyConstraints">ObeyConstraints Property</seealso>
        public int ChServerPort
        {
            get { return _chServerPort; }
            // Used together with ChServer for both the cost calculator and the penalty transcoder
            // request.
            set { _chServerPort = value; }
        }

        /// <summary>Enables the RouteMatrix object to persist its calculated values to a file.</summary>
        /// <seealso cref="M:Zennetia.SyraLor.FastRouteMatrix.Create">Create Method</seealso>
        /// <seealso cref="T:Zennetia.SyraLor.FastRouteMatrix">RouteMatrix Class</seealso>
        /// <seealso cref="Strategy">Strategy</seealso>
        /// <seealso cref="MaxCost">MaxCost</seealso>
        /// <seealso cref="MaxStops">MaxStops</seealso>
        /// <seealso cref="JournalFileName">JournalFileName</seealso>
        /// <seealso cref="FileName">FileName</seealso>
        /// <seealso cref="Path">Path</seealso>
        /// <seealso cref="KeepInMemory">KeepInMemory</seealso>
        /// <seealso cref="NumThreads">NumThreads</seealso>
        /// <seealso cref="SplitThreshold">SplitThreshold</seealso>
        /// <seealso cref="CurrentTime">CurrentTime</seealso>
        /// <seealso cref="ObeyConstraints">ObeyConstraints</seealso>
        public bool Persist
        {
            set
            {
                OnPropertySet("Persist");

                // Persisting requires KeepInMemory for the multi-threaded type and rules out the
                // contraction-hierarchy type.
                persist = value;
            }
        }

        /// <summary>
        ///   Sets the JournalFileName where <see cref="FastRouteMatrix">RouteMatrix</see> should store its file.
        ///   If path leads to an existing file, then matrix will load this file.
        /// </summary>
        public string JournalFileName
        {
            set
            {
                OnPropertySet("JournalFileName");

                _jourFile = value;
                
                // The suffix depends on whether FileName is already set, not on the journal value,
                // so the order in which the two properties are set changes the stored journal
                // name.
                if (!string.IsNullOrEmpty(_fileName))
                {
                    _jourFile += ".gb";
                }
            }
        }

        /// <summary>Sets the maximum cost for a trip.</summary>
        /// <seealso cref="MaxStops">MaxStops</seealso>
        public LinkCost MaxCost
        {
            set
            {
                OnPropertySet("MaxCost");

                // Forwarded to both calculators when they are constructed.
                _maxCost = value;
            }
        }

        /// <summary>
        ///   Sets the maximum number of stops allowed in the RouteMatrix file.
        ///   Any stops above this limit will be ignored if the option is set.
        /// </summary>
        public int MaxStops
        {
            set
            {
                OnPropertySet("MaxStops");

                // Any value other than Int32.MaxValue excludes the contraction-hierarchy type;
                // otherwise it is forwarded to the multi-threaded worker.
                _maxStops = value;
            }
        }

        /// <summary>Gets a count of all stops in matrix.</summary>
        public ushort Size { get { return (ushort)stops.Length; } }

        /// <summary>
        /// Size casts stops.Length to ushort, so GetSlot, GetLocation and the ushort overloads
        /// address slots 0 through 65535.
        /// </summary>
        public bool AreSlotNumbersConstant { get { return true; } }

        /// <summary>Gets or sets number ot threads used to calculate the matrix..</summary>
        public int NumThreads { get { return numThreads; } set { numThreads = value; } }

        #region Creation

        /// <summary>Create the matrix from the currently added stops.</summary>
        public void Create()
        {
            // Synchronous full rebuild over every slot; events run on the calling thread because
            // async is false.
            async = false;
            startSlot = 0;
            endSlot = (uint)(Size - 1);
            // CreateMatrix replaces this with each type it tries, then with the one that succeeds
            // or NoMatrix.
            _type = RouteMatrixType.NoMatrix;         

            // Uses the caller's repository, which CreateMatrix reassigns to the same thread.
            CreateMatrix(Repository.CurrentThreadRepository, startSlot, endSlot);
        }

        /// <summary>
        ///   Creates empty matrix.
        ///   Can be used with <see cref="AddPartitionedStops">AddPartitionedStops</see> or <see cref="AddStops">AddStops</see> methods
        /// </summary>
        public FastRouteMatrix()
        {
            stops = new RouteStop[0];
        }

        /// <summary>
        ///   Creates a RouteMatrix wit the provided stops.
        /// </summary>
        public FastRouteMatrix(RouteStop[] stops, params CostType[] costTypes)
        {
            // An empty params list keeps the default distance, time and abstract cost types.
            if (costTypes.Length > 0)
            {
                _costTypes = new List<CostType>(costTypes);
            }

            int[] stopLocations;
            // All stops go into partition 0 and their slots are discarded; no costs exist until
            // Create or an Add call runs.
            AddStopsToPartition(stops, 0, out stopLocations);
        }

        public Thread CreateAsync()
        {
            async = true;
            startSlot = 0;
            endSlot = (uint)(Size - 1);

            var repository = Repository.CurrentThreadRepository;

            // The lambda reads startSlot and endSlot when the thread runs, and the repository is
            // captured here because the new thread has its own current repository.
            var factory = new ThreadStart(() => CreateMatrix(repository, startSlot, endSlot));
            var thread = new Thread(factory) { Name = "FastRouteMatrix Factory" };
            // Exceptions from CreateMatrix are raised on this thread, not on the caller's, so
            // failures reach the caller only through MatrixCalculated with NoMatrix.
            thread.Start();

            return thread;
        }

        #endregion
        #region Accessing

        /// <summary>Returns travel times for a specified stop.</summary>
        public double[] Times(int stopNumber)
        {
            if (!_costTypes.Contains(CostType.Time))
            {
                throw new RouteMatrixOperationNotSupportedException("Tried to get times on matrix which doesn't contain time costs.");
            }

            // Returns the stored row array itself, so changes made by a caller change the matrix.
            if (_keepMatrixInMemory)
            {
                return _times[stopNumber];
            }

            if (MatrixType == RouteMatrixType.FileMatrix)
            {
                // Opens the lookup on every call and builds the row by querying each pair in the
                // file's location order, which is taken as the slot order.
                var fileMatrix = FileMatrixLookup.Create(GetPath(), "");

                var rTimes = new double[Size];
                Fill(rTimes, EmptyTime);

                var locations = ArrayUtils.ToArray<LatLon>(fileMatrix.Locations);

                for (int i = 0; i < Size; i++)
                {
                    var tad = fileMatrix.GetTimeAndDistance(locations[stopNumber], locations[i]);
                    // Stored and returned in seconds; GetTime divides by 60 for minutes.
                    rTimes[i] = tad.Value.Time.TotalSeconds;
                }
                
                return rTimes;
            }

            throw new RouteMatrixOperationNotSupportedException("There is no source to read Times from. Please specify KeepInMemory = true or provide a valid matrix FileName");
        }

        /// <summary>Returns travel times for a specified stop.</summary>
        public double[] Times(int stopNumber, int maxStops, LinkCost maxCost)
        {
            // maxStops and maxCost are accepted for the interface and ignored.
            return Times(stopNumber);
        }

        /// <summary>Returns distances for a specified stop.</summary>
        /// <seealso cref="M:Zennetia.SyraLor.FastRouteMatrix.GetTimes(System.Int32)">GetTimes</seealso>
        public double[] Distances(int stopNumber)
        {
            if (!_costTypes.Contains(CostType.Distance))
            {
                throw new RouteMatrixOperationNotSupportedException("Tried to get distance on matrix which doesn't contain distance costs.");
            }

            if (_keepMatrixInMemory)
            {
                return _distances[stopNumber];
            }

            if (MatrixType == RouteMatrixType.FileMatrix)
            {
                // Same per-call file query as Times, taking the distance half of each
                // time-and-distance pair.
                var fileMatrix = FileMatrixLookup.Create(GetPath(), "");

                var rTimes = new double[Size];
                Fill(rTimes, EmptyDistance);

                var locations = ArrayUtils.ToArray<LatLon>(fileMatrix.Locations);

                for (int i = 0; i < Size; i++)
                {
                    var tad = fileMatrix.GetTimeAndDistance(locations[stopNumber], locations[i]);
                    rTimes[i] = tad.Value.Distance;
                }

                return rTimes;
            }

            throw new RouteMatrixOperationNotSupportedException("There is no source to read Distances from. Please specify KeepInMemory = true or provide a valid matrix FileName");
        }

        /// <summary>Returns distances for a specified stop.</summary>
        /// <seealso cref="Times">Times</seealso>
        public double[] Distances(int stopNumber, int maxStops, LinkCost maxCost)
        {
            // The extra limits are ignored.
            return Distances(stopNumber);
        }

        /// <summary>Returns penalty codes for a specified stop.</summary>
        /// <seealso cref="Times">Times</seealso>
        public uint[] Penalties(int stopNumber)
        {
            if (!_costTypes.Contains(CostType.Penalty))
            {
                throw new RouteMatrixOperationNotSupportedException("Tried to get penalty on matrix which doesn't contain penalty costs.");
            }

            if (_keepMatrixInMemory)
            {
                // Penalties exist only in memory; the temporary and final files receive distances
                // and times only.
                return _penalties[stopNumber];
            }

            throw new RouteMatrixOperationNotSupportedException("There is no source to read Penalties from. Please specify KeepInMemory = true");
        }

        #endregion
        #region Adding Stops

        /// <summary>Add the stops provided to a matrix asynchronously.</summary>
        /// <param name="partitionedStops">Array of partitions to add. Each element is an array os routestops, which form partition</param>
        /// <param name="stopLocations">This is an array of the location of each stop in the new matrix.</param>
        /// <returns>A thread that contains the async operation.</returns>
        public Thread AddPartitionedStopsAsync(RouteStop[][] partitionedStops, out int[][] stopLocations)
        {
            async = true;
            int newStops = 0;

            var stopSlots = new int[partitionedStops.Length][];

            for (int i = 0; i < partitionedStops.Length; i++)
            {
                stopSlots[i] = new int[partitionedStops[i].Length];
                // Each outer array index becomes the partition number; a location already owned by
                // another partition throws, leaving partitions handled earlier in the loop added.
                newStops += AddStopsToPartition(partitionedStops[i], i, out stopSlots[i]); 
            }
            
            stopLocations = stopSlots;

            if (newStops == 0)
            {
                // With nothing new, only the completion event is raised, still on a separate
                // thread so the caller always gets a thread to join.
                var asyncOp = new ThreadStart(() => OnMatrixCalculated());
                var tr = new Thread(asyncOp) { Name = "FastRouteMatrix Factory" };
                tr.Start();
                
                return tr;
            }

            // New locations are appended, so they occupy the last newStops slots. Example: 3 new
            // stops bring Size to 10, giving the range 7 to 9.
            startSlot = (uint)(Size - newStops);
            endSlot = (uint)(Size - 1);

            // Without in-memory rows or a loaded file there are no earlier values to keep, so
            // every row is recalculated from slot 0.
            if (!_keepMatrixInMemory && _type != RouteMatrixType.FileMatrix)
            {
                startSlot = 0;
            }

            var repository = Repository.CurrentThreadRepository;

            // startSlot and endSlot are read when the thread starts, after the adjustments above.
            var createMatrix = new ThreadStart(() => CreateMatrix(repository, startSlot, endSlot));
            var factoryThread = new Thread(createMatrix) { Name = "FastRouteMatrix Factory" };
            factoryThread.Start();

            return factoryThread;
        }

        /// <summary>Add the stops provided to a matrix asynchronously.</summary>
        /// <param name="newStops">RouteStops to add.</param>
        /// <param name="stopLocations">This is an array of the location of each stop in the new matrix.</param>
        /// <returns>A thread that contains the async operation.</returns>
        public Thread AddStopsAsync(RouteStop[] newStops, out int[] stopLocations)
        {
            async = true;

            int totalStops = AddStopsToPartition(newStops, 0, out stopLocations);

            // totalStops counts only new distinct locations; duplicates of stored locations return
            // their existing slots and trigger no calculation.
            if (totalStops == 0)
            {
                var asyncOp = new ThreadStart(() => OnMatrixCalculated());
                var tr = new Thread(asyncOp) { Name = "FastRouteMatrix Factory" };
                tr.Start();

                return tr;
            }

           // Same appended-range rule as AddPartitionedStopsAsync.
           startSlot = (uint) (Size - totalStops);
           endSlot = (uint) (Size - 1);

           // Without memory or file backing, nothing can be kept, so the range is widened to all
           // slots.
           if (!_keepMatrixInMemory && _type != RouteMatrixType.FileMatrix)
           {
               startSlot = 0;
           }

           var repository = Repository.CurrentThreadRepository;

           var createMatrix = new ThreadStart(() => CreateMatrix(repository, startSlot, endSlot));
           var factoryThread = new Thread(createMatrix) { Name = "FastRouteMatrix Factory" };
           factoryThread.Start();

           return factoryThread;
        }

        /// <summary>Add a stop to a matrix asynchronously</summary>
        /// <param name="newStop">A RouteStop to add to the matrix.</param>
        /// <param name="stopLocation">This is an index of the new stop in the matrix.</param>
        /// <returns></returns>
        public Thread AddStopAsync(RouteStop newStop, out int stopLocation)
        {
            int[] stopLocations;
            Thread result = AddStopsAsync(new[] { newStop }, out stopLocations);

            // A single input stop yields exactly one slot, either new or existing.
            stopLocation = stopLocations[0];

            return result;
        }

        /// <summary>
        /// Assigns slots to stops and returns how many distinct new locations were appended.
        /// Example: with A in slot 0 and partition 0, adding [B, A, B] to partition 0 gives [1, 0,
        /// 1], returns 1, and stops becomes [A, B].
        /// </summary>
        public int AddStopsToPartition(ICollection<RouteStop> newStops, int partition, out int[] stopLocations)
        {
            // Indexes are the location of the stop in the new matrix (including duplicate indexes).
            int[] result = new int[newStops.Count];
            var stops = new List<RouteStop>(this.stops);
            var oldPartition = new List<int>(this.partition);
            int current = 0;
            int newCount = 0;
            
            foreach (var newStop in newStops)
            {
                // Invalid or empty locations are rejected before any lookup, so each stored slot
                // has a usable location.
                if (!newStop.Location.IsValid || newStop.Location == LatLon.Empty)
                {
                    throw new ArgumentOutOfRangeException("RouteStop", string.Format("Unable to add invalid or empty LatLon", newStop.Location));
                }

                var index = 0;

                if (_locations.TryGetValue(newStop.Location, out index))
                {
                    // Checked against the local copy, which already includes additions from this
                    // call, so a repeated new location in the same call is found in the right
                    // partition.
                    if(oldPartition[index] != partition)
                    {
                        throw new ArgumentException(string.Format("Stop at Location {0} in partition {1} is already allocated to partition {2}", 
                            newStop.Location, 
                            partition, 
                            this.partition[index]));
                    }
                    
                    // An existing location reuses its slot and is not counted as new.
                    result[current] = index;
                }
                else
                {
                    result[current] = stops.Count;
                    stops.Add(newStop);
                    oldPartition.Add(partition);
                    // The dictionary is updated at once, while stops and partitions are committed
                    // only after the loop.
                    _locations.Add(newStop.Location, stops.Count - 1);
                    newCount += 1;
                }

                ++current;
            }

            // Replaces the arrays with the grown copies so slot i, stops[i] and partition[i] stay
            // aligned.
            this.stops = stops.ToArray();
            this.partition = oldPartition.ToArray();
            stopLocations = result;

            return newCount;
        }

        /// <summary>Add the provided stops to a matrix.</summary>
        /// <param name="partitionedStops">Array of partitions to add. Each element is an array os routestops, which form partition</param>
        /// <returns>An array of the location of each stop in the new matrix.</returns>
        public int[][] AddPartitionedStops(RouteStop[][] partitionedStops)
        {
            int newStops = 0;
            var stopSlots = new int[partitionedStops.Length][];

            for(int i = 0; i < partitionedStops.Length; i++)
            { 
                stopSlots[i] = new int[partitionedStops[i].Length];
                newStops += AddStopsToPartition(partitionedStops[i], i, out stopSlots[i]);
            }

            // No new location means nothing to calculate, but MatrixCalculated is still raised so
            // listeners see completion.
            if (newStops == 0)
            {
                OnMatrixCalculated();
                return stopSlots;
            }

            // Recalculates only the appended slots when old values can be kept in memory or in the
            // file.
            startSlot = (uint)(Size - newStops);
            endSlot = (uint)(Size - 1);

            if (!_keepMatrixInMemory && _type != RouteMatrixType.FileMatrix)
            {
                startSlot = 0;
            }
            // Runs synchronously on the caller's thread and repository.
            CreateMatrix(Repository.CurrentThreadRepository, startSlot, endSlot);

            return stopSlots;
        }

        /// <summary>Add a stop to a matrix.</summary>
        /// <param name="newStop">A RouteStop to add to the matrix.</param>
        /// <returns>The index of the new stop in the matrix.</returns>
        public int AddStop(RouteStop newStop)
        {
            // One stop in, one slot out, existing or new.
            return AddStops(new RouteStop[] { newStop })[0];
        }

        /// <summary>Add the stops provided to a matrix.</summary>
        /// <param name="partitionedLocations">Array of partitions to add. Each element is an array os routestops, which form partition</param>
        public virtual void Add(LatLon[][] partitionedLocations)
        {
            // Wraps every location in a RouteStop while keeping the partition layout, so partition
            // numbers follow the outer array index.
            RouteStop[][] newStops = ArrayUtils.ConvertAll<LatLon[], RouteStop[]>(
                partitionedLocations, 
                delegate(LatLon[] array) { return ArrayUtils.ConvertAll<LatLon, RouteStop>(array, delegate(LatLon location) { return new RouteStop(location); }); });

            AddPartitionedStops(newStops);
        }

        /// <summary>Add the stops provided to a matrix.</summary>
        /// <param name="newStops">RouteStops to add.</param>
        /// <returns>An array of the location of each stop in the new matrix.</returns>
        public int[] AddStops(RouteStop[] newStops)
        {
            int[][] result = AddPartitionedStops(new RouteStop[][]{ newStops });

            return result[0];
        }

        #endregion
        #region Misc

        /// <summary>Recreates matrix structure from the very beginning and resets all the values in matrix.</summary>
        public void RecalculateFull()
        {
            // Rebuilds every slot through Create.
            Create();
        }

        public void RecalculateFullAsync()
        {
            // The thread returned by CreateAsync is dropped, so completion is known only from
            // MatrixCalculated.
            CreateAsync();
        }

        public int GetPartition(LatLon location)
        {
            // Resolves the slot first, so a location unknown to the matrix fails in GetSlot.
            return GetPartition(GetSlot(location));
        }

        public int GetPartition(int slot)
        {
            // Partition numbers come from the outer array index used when the stop was added.
            return partition[slot];
        }

        public ushort GetSlot(LatLon location)
        {
            if (_keepMatrixInMemory)
            {
                // The dictionary indexer throws KeyNotFoundException for a location that was never
                // added.
                return (ushort)_locations[location];
            }

            if (_type == RouteMatrixType.FileMatrix)
            {
                // In file mode the slot is the location's position in the file's location list,
                // read from the file on every call.
                var fileMatrix = FileMatrixLookup.Create(GetPath(), "");
                var locations = ArrayUtils.ToArray<LatLon>(fileMatrix.Locations);

                return (ushort)ArrayUtils.FindIndex<LatLon>(locations, e => e == location);
            }

            throw new RouteMatrixOperationNotSupportedException("There is no source to read Locations from. Please specify KeepInMemory = true or provide a valid matrix FileName");
        }

        public bool Contains(LatLon location)
        {
            // The dictionary is filled by AddStopsToPartition in every storage mode, so it is
            // checked first.
            if (_locations.ContainsKey(location))
            {
                return true;
            }

            // Falls back to the saved file's locations when a file name is set.
            if (!string.IsNullOrEmpty(_fileName))
            {
                var fileMatrix = FileMatrixLookup.Create(GetPath(), "");
                return ArrayUtils.Contains<LatLon>(fileMatrix.Locations, location);
            }

            return false;
        }

        public LatLon GetLocation(ushort slot)
        {
            // Reads the stops array directly, so it works in any storage mode.
            return stops[slot].Location;
        }

        public void Cancel()
        {
            // Copied to a local first because OnMatrixCalculated can null the field on another
            // thread.
            var calculator = _fastRouteMatrix;

            if (calculator != null)
            {
                calculator.Cancel();
            }
        }

        public void RequestReturn()
        {
            // Always throws; there is no early return.
            throw new NotImplementedException(string.Format("Early return is not implemented for {0}", GetType().Name));
        }

        public virtual Single GetTime(LatLon from, LatLon to)
        {
            Boolean estimated;
            return GetTime(from, to, out estimated);
        }
        
        public virtual Single GetTime(LatLon from, LatLon to, out Boolean estimated)
        {
            return GetTime(GetSlot(from), GetSlot(to), out estimated);
        }

        public virtual Single GetTime(UInt16 from, UInt16 to)
        {
            Boolean estimated;
            return GetTime(from, to, out estimated);
        }

        /// <summary>
        /// Never an estimate in this class; the out value exists for the interface.
        /// </summary>
        public virtual Single GetTime(UInt16 from, UInt16 to, out Boolean estimated)
        {
            estimated = false;

            // Fetches the whole row, then converts seconds to minutes. Example: 540 seconds gives
            // 9.0.
            return Convert.ToSingle(Times(from)[(int)to] / 60.0);
        }

        public virtual UInt32 GetPenaltyCode(LatLon from, LatLon to)
        {
            return GetPenaltyCode(GetSlot(from), GetSlot(to));
        }

        public virtual UInt32 GetPenaltyCode(UInt16 from, UInt16 to)
        {
            // Goes through Penalties, so it throws unless Penalty is a cost type and memory mode
            // is on.
            return Penalties(from)[(int)to];
        }

        public virtual Single GetPenaltyFactor(LatLon from, LatLon to, DateTime dt)
        {
            return GetPenaltyFactor(GetSlot(from), GetSlot(to), dt);
        }

        public virtual Single GetPenaltyFactor(UInt16 from, UInt16 to, DateTime dt)
        {
            uint code = GetPenaltyCode(from, to);

            // With the default null transcoder the factor comes from that implementation; a real
            // one is set only after the server call in GetPenaltyTranscoder.
            return penaltyTranscoder.GetPenaltyFactor(dt, code);
        }

        public virtual uint GetDistance(LatLon from, LatLon to)
        {
            Boolean estimated;
            return GetDistance(from, to, out estimated);
        }

        public virtual uint GetDistance(LatLon from, LatLon to, out Boolean estimated)
        {
            return GetDistance(GetSlot(from), GetSlot(to), out estimated);
        }

        public virtual uint GetDistance(ushort from, ushort to)
        {
            Boolean estimated;
            return GetDistance(from, to, out estimated);
        }

        public virtual uint GetDistance(ushort from, ushort to, out Boolean estimated)
        {
            estimated = false;

            // Convert.ToUInt32 rounds the stored distance to the nearest integer, with ties going
            // to the even value.
            return Convert.ToUInt32(Distances(from)[(int)to]);
        }

        /// <summary>Returns an array of the RouteStop locations in the matrix.</summary>
        public LatLon[] GetFlatOrderedLocations()
        {
            // Locations are returned in slot order across all partitions.
            return ArrayUtils.ConvertAll<RouteStop, LatLon>(stops, route => route.Location);
        }

        /// <summary>Returns a multidimentional array of RouteStop locations in the matrix by partitions.</summary>
        public LatLon[][] GetOrderedLocations()
        {
            // Indexing lists by partition value assumes partition numbers run from 0 to count
            // minus 1. Example: partitions [0, 1, 0] give list 0 with slots 0 and 2 and list 1
            // with slot 1.
            var distinctPartitions = ArrayUtils.Distinct(partition);
            var result = new List<LatLon>[distinctPartitions.Length];

            for(int i = 0; i < result.Length; ++i)
            {
                result[i] = new List<LatLon>();
            }

            for (int i = 0; i < partition.Length; ++i)
            {
                var currentPartition = partition[i];
                result[currentPartition].Add(stops[i].Location);
            }

            return ArrayUtils.ConvertAll<List<LatLon>, LatLon[]>(result, list => list.ToArray());
        }

        public double AddStatusPercentage
        {
            get 
            {
                // Ready means no pass is running, so progress is reported as complete.
                if (MatrixState == RouteMatrixState.Ready)
                {
                    return 1;
                }

                // Uses the range width without adding one. Example: adding slots 7 to 9 divides by
                // 2.
                int addingLength = (int)(endSlot - startSlot);

                // A single-slot range or an empty one is reported as complete.
                if (addingLength < 1)
                {
                    return 1;
                }

                return  ((double)rowCounter / (double)addingLength); 
            }
        }

        #endregion

		#region Event Management

        /// <summary>
        /// Starts each subscriber on its own asynchronous call so a slow handler does not delay the
        /// others; EndInvokeAsync is the completion callback.
        /// </summary>
        protected void HandleInvocationListAsync<T>(EventHandler<T> handler, T args) where T : EventArgs
		{
            foreach (EventHandler<T> invocationTarget in handler.GetInvocationList())
            {
                invocationTarget.BeginInvoke(this, args, EndInvokeAsync, invocationTarget);
            }
		}

        internal void OnRowCalculated(int slotNo, LatLon location, Cost[] costs)
        {
            // The local copy keeps the null check and the invocation on the same subscriber list
            // if handlers change concurrently.
            var handler = RowCalculated;

            if (handler != null)
            {
                var args = new RowCalculatedEventArgs(slotNo, location, costs);

                if (async)
                {
                    HandleInvocationListAsync(handler, args);
                    return;
                }

                // In synchronous mode handlers run on the thread that produced the row, inside
                // MatrixLocker.
                handler(this, args);
            }
        }

        protected void OnMatrixCalculated(RouteMatrixType matrixType, IRouteMatrix matrix)
        {
            var handler = MatrixCalculated;

            if (handler != null)
            {
                // Passes this instance, so handlers can read values straight away.
                var args = new MatrixEventArgs(matrix, matrixType);

                if (async)
                {
                    HandleInvocationListAsync(handler, args);
                    return;
                }

                handler(this, args);
            }
        }

        protected void OnMatrixCalculating(RouteMatrixType matrixType)
        {
            var handler = MatrixCalculating;

            if (handler != null)
            {
                // No matrix exists yet when a type begins, so the matrix argument is null.
                var args = new MatrixEventArgs(null, matrixType);

                if (async)
                {
                    HandleInvocationListAsync(handler, args);
                    return;
                }

                handler(this, args);
            }
        }

        protected double ClampDistanceIfNecessary(double gbDistance)
        {
            // Example: with MaxDistance 50000, the empty placeholder becomes 50000; with the
            // default infinity, values pass through unchanged.
            return Math.Min(gbDistance, Convert.ToDouble(_maxDistance));
        }

        protected double ClampTimeIfNecessary(double gbTime)
        {
            // MaxTime is in minutes and cells are in seconds. Example: MaxTime 30 caps cells at
            // 1800.
            return Math.Min(gbTime, Convert.ToDouble(_maxTime * 60.0));
        }

        private static void EndInvokeAsync(IAsyncResult ar)
        {
            // The delegate that was started is recovered from the async result so EndInvoke can
            // collect its outcome.
            var del = ((AsyncResult)ar).AsyncDelegate as EventHandler;

            if (del != null)
            {
                try
                {
                    // An exception thrown by a handler surfaces here; it is logged and rethrown on
                    // the callback thread.
                    del.EndInvoke(ar);
                }
                catch (Exception e)
                {
                    log.Error("Unable to end asynchronous event invoke. {0}", e.Message);
                    throw;
                }
            }
        }

        #endregion

        #region Utility methods

        /// <summary>
        /// Names the persisted state file from the stop coordinates in slot order, so the same
        /// locations in another order give a different name. The name carries no directory, so the
        /// file is relative to the working directory.
        /// </summary>
        private static string CreateHash(IEnumerable<RouteStop> stops)
        {
            using (var memory = new MemoryStream())
            {
                var writer = new BinaryWriter(memory);

                foreach (var stop in stops)
                {
                    writer.Write(stop.Location.Lat);
                    writer.Write(stop.Location.Lon);
                }

                // The hash string plus ".matrix" is the file name used by WriteMatrixState and
                // ReadMatrixState.
                var result = StringUtil.ComputeHashString(memory.ToArray());
                result += ".matrix";

                return result;
            }
        }

        private static void Fill<T>(T[] array, T value)
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = value;
            }
        }

        /// <summary>
        /// Produces a row made only of placeholder values for a stop that AddMatrix does not send
        /// to a calculator. The row is stored and written like a calculated one and counted in
        /// progress.
        /// </summary>
        private void ProcessRow(int slotNo, LatLon location)
        {
            lock (MatrixLocker)
            {
                double[] distances = new double[Size];
                double[] times = new double[Size];
                uint[] penCodes = new uint[Size];
                Fill(distances, EmptyDistance);
                Fill(times, EmptyTime);
                Fill(penCodes, EmptyPenalty);

                // We don't want the distance and time and penalty to be FLOAT.MAX_VALUE which could be implied from the penalty Code so clamp them
                {
                    for (int i = 0; i < distances.Length; i++)
                    {
                        distances[i] = ClampDistanceIfNecessary(distances[i]);
                    }

                    for (int i = 0; i < times.Length; i++)
                    {
                        times[i] = ClampTimeIfNecessary(times[i]);
                    }
                }

                // Stores the new arrays as the row for that slot; only cost types in use are
                // stored.
                if (_keepMatrixInMemory)
                {
                    if (_costTypes.Contains(CostType.Time))
                    {
                        _times[slotNo] = times;
                    }

                    if (_costTypes.Contains(CostType.Distance))
                    {
                        _distances[slotNo] = distances;
                    }

                    if (_costTypes.Contains(CostType.Penalty))
                    {
                        _penalties[slotNo] = penCodes;
                    }
                }

                // Streams the row to the temporary file only when building a new matrix without
                // memory; a loaded file matrix needs no copy.
                if (!_keepMatrixInMemory && !string.IsNullOrEmpty(_fileName) && _type != RouteMatrixType.FileMatrix)
                {
                    _vmatrix.WriteRow(location, (ushort)slotNo, distances, times);
                }

                // Counted inside the lock, so progress stays consistent across worker threads.
                ++rowCounter;

                var result = new Cost[Size];

                for (int i = 0; i < Size; i++)
                {
                    // Each cell becomes a Cost carrying the cost types in use and the transcoder,
                    // so listeners can read factors.
                    result[i] = new Cost(_costTypes.ToArray(),
                                         distances[i],
                                         times[i],
                                         0,
                                         penCodes[i],
                                         penaltyTranscoder);
                }
           
                OnRowCalculated(slotNo, location, result);
            }
        }

        /// <summary>
        /// Row callback for both calculators and for file traversal. e.SlotNo is the calculator's
        /// index, translated through _stopSlots to the matrix slot. The row starts from stored
        /// values, and calculated values overwrite only cells whose row or column lies in the
        /// current range.
        /// </summary>
        private void CopyTriangle(object sender, RowCalculatedEventArgs e)
        {
            lock (MatrixLocker)
            {
                int row = _stopSlots[e.SlotNo];
                LatLon location = e.Location;

                double[] distances = new double[Size];
                double[] times = new double[Size];
                uint[] penCodes = new uint[Size];
                Fill(distances, EmptyDistance);
                Fill(times, EmptyTime);
                Fill(penCodes, EmptyPenalty);

                // A row outside the range, or a pass that covers only part of the slots, starts
                // from stored values. Example: Size 10 with partitions of 6 and 4 gives a count of
                // 6, which differs from 10, so cells outside the partition are kept.
                bool outOfRange = (row < startSlot) || (row > endSlot);
                outOfRange |= Size != _stopSlots.Count;

                if (outOfRange)
                {
                    //keep the previously calculated values of rows outside the recalculated range
                    if (_keepMatrixInMemory)
                    {
                        if (_costTypes.Contains(CostType.Time) && _times[row] != null)
                        {
                            // BlockCopy counts bytes, hence the sizeof multiplier; stored rows
                            // were grown to Size by ResizeDistanceAndTimeMatrix before the pass.
                            Buffer.BlockCopy(_times[row], 0, times, 0, Size * sizeof (double));
                        }

                        if (_costTypes.Contains(CostType.Distance) && _distances[row] != null)
                        {
                            Buffer.BlockCopy(_distances[row], 0, distances, 0, Size * sizeof (double));
                        }

                        if (_costTypes.Contains(CostType.Penalty) && _penalties[row] != null)
                        {
                            Buffer.BlockCopy(_penalties[row], 0, penCodes, 0, Size * sizeof (uint));
                        }
                    }
                    else if (!string.IsNullOrEmpty(_fileName))
                    {
                        FileMatrixLookup matrixLookup = null;

                        try
                        {
                            // If the file cannot be opened, the error is logged and old columns
                            // keep their placeholders instead of failing the pass.
                            matrixLookup = FileMatrixLookup.Create(GetPath(), "");
                        }
                        catch (Exception reason)
                        {
                            log.Error("Unable to open file matrix during ProcessRow. {0}", reason.Message);
                        }

                        for (int i = 0; i < Size; i++)
                        {
                            // Only old rows read old columns from the file; new cells come from
                            // the calculator below.
                            if (!((row >= startSlot) && (row <= endSlot)))
                            {
                                if (!((i >= startSlot) && (i <= endSlot)))
                                {
                                    if (matrixLookup != null)
                                    {
                                        try
                                        {
                                            // Looked up by location pair, so the file's own slot
                                            // order does not matter; penalties get the placeholder
                                            // because the file has none.
                                            var tad = matrixLookup.GetTimeAndDistance(location, stops[i].Location);
                                            times[i] = tad.Value.Time.TotalSeconds;
                                            distances[i] = tad.Value.Distance;
                                            penCodes[i] = EmptyPenalty;
                                        }
                                        catch (Exception reason)
                                        {
                                            log.Error("Unable to read file matrix during ProcessRow. {0}", reason.Message);
                                        }
                                    }
                                }
                            }
                        }                       
                    }
                }

                //replace intacted values with calculated ones
                for (int i = 0; i < _stopSlots.Count; i++)
                {
                    // A cell takes the calculated value when its row or column is in the range.
                    // Example: with range 7 to 9 and old row 2, only the columns for slots 7, 8
                    // and 9 change.
                    if ((row >= startSlot && row <= endSlot) || (_stopSlots[i] >= startSlot && _stopSlots[i] <= endSlot))
                    {
                        if (_costTypes.Contains(CostType.Distance))
                        {
                            // Column i of the calculator's result belongs to matrix slot
                            // _stopSlots[i].
                            distances[_stopSlots[i]] = e.Costs[i].DistanceMeters;
                        }

                        if (_costTypes.Contains(CostType.Time))
                        {
                            times[_stopSlots[i]] = e.Costs[i].TimeSeconds;
                        }

                        if (_costTypes.Contains(CostType.Penalty))
                        {
                            penCodes[_stopSlots[i]] = e.Costs[i].PenaltyValue;
                        }
                    }
                }
                
                //We don't want the distance and time and penalty to be FLOAT.MAX_VALUE which could be implied from the penalty Code so clamp them
                if (_costTypes.Contains(CostType.Distance))
                {
                    // Unlike ProcessRow, only the cost types in use are clamped here.
                    for (int i = 0; i < distances.Length; i++)
                    {
                        distances[i] = ClampDistanceIfNecessary(distances[i]);
                    }
                }

                if (_costTypes.Contains(CostType.Time))
                {
                    for (int i = 0; i < times.Length; i++)
                    {
                        times[i] = ClampTimeIfNecessary(times[i]);
                    }
                }
               
                // Replaces the stored row with the merged one.
                if (_keepMatrixInMemory)
                {
                    if (_costTypes.Contains(CostType.Time))
                    {
                        _times[row] = times;
                    }

                    if (_costTypes.Contains(CostType.Distance))
                    {
                        _distances[row] = distances;
                    }

                    if (_costTypes.Contains(CostType.Penalty))
                    {
                        _penalties[row] = penCodes;
                    }
                }

                if (!_keepMatrixInMemory && !string.IsNullOrEmpty(_fileName) && _type != RouteMatrixType.FileMatrix)
                {
                    // Written under the matrix slot number, not the calculator index.
                    _vmatrix.WriteRow(location, (ushort)row, distances, times);
                }

                // Counts file rows too when a saved matrix is loaded through TraverseAll.
                ++rowCounter;

                var result = new Cost[Size];

                for (int i = 0; i < Size; i++)
                {
                    result[i] = new Cost(_costTypes.ToArray(),
                                        distances[i],
                                        times[i],
                                        0,
                                        penCodes[i],
                                        penaltyTranscoder);
                }

                // Listeners receive the matrix slot and the merged full-width row.
                OnRowCalculated(row, location, result);
            }
        }

        /// <summary>
        /// Asks the server for a penalty transcoder, which arrives through the SetPenaltyTranscoder
        /// callback. The country comes from reverse-geocoding the first stop, so at least one stop
        /// and a server are needed; CreateMatrix resets its state and rethrows any failure.
        /// </summary>
        private void GetPenaltyTranscoder()
        {
            Action<IPenaltyTranscoder> penaltyCodeTranscoderSetter = SetPenaltyTranscoder;
            var client = new Client(ChServer, ChServerPort, TimeSpan.MaxValue);
            Country country = GeoCoder.ReverseGeoCodeFull(Stops[0].Location).Address.Country;
            client.PerformRequest(new ContractionHierarchyRequest(country, _strategy ?? new RoutingStrategyFastest(), VehicleSpec, penaltyCodeTranscoderSetter, null));
        }

        private void SetPenaltyTranscoder(IPenaltyTranscoder transcoder)
        {
            penaltyTranscoder = transcoder;
        }

		/// <summary>
		/// Finishes a pass: clears the calculator, saves a newly built matrix under FileName,
		/// removes the temporary file and raises MatrixCalculated. A successful save turns the type
		/// into FileMatrix, so later reads outside memory mode use the file.
		/// </summary>
		private void OnMatrixCalculated()
		{
		    lock (MatrixLocker)
		    {
                _fastRouteMatrix = null;

		        // Nothing is saved when no file name is set, when the matrix was itself loaded
		        // from the file, or when no type was ever attempted.
		        if (!string.IsNullOrEmpty(_fileName) && (_type != RouteMatrixType.FileMatrix && _type != default(RouteMatrixType)))
		        {
		            try
		            {
		                // In memory the whole matrix is written out; otherwise the temporary file
		                // already holds every row and only needs copying.
		                if (_keepMatrixInMemory)
		                {
		                    WriteFileMatrix();
		                }
		                else
		                {
		                    CopyTmpFile();
		                }

		                _type = RouteMatrixType.FileMatrix;
		            }
		            catch (Exception)
		            {
                        // Any failure deletes the target, so a partly written file is never loaded
                        // later; the type stays as built.
                        DeleteCorruptFile();
		            }
		        }

                // After the copy the temporary file is deleted and _vmatrix becomes null, so the
                // next pass creates a fresh one.
                if (!_keepMatrixInMemory && !string.IsNullOrEmpty(_fileName) && _vmatrix != null)
                {
                    DeleteTmpFile();
                }

                OnMatrixCalculated(_type, this);
		    }
		}

        private void CopyTmpFile()
        {
            // The final file is overwritten if present.
            File.Copy(_vmatrix.FilePath, GetPath(), true);
        }

        private void WriteFileMatrix()
	    {
	        var fileName = GetPath();
            // Sized to the current slot count before this instance is passed as the data source.
            MatrixFile fileMatrixCreation = MatrixFile.Create(fileName, Size, 5);
	        fileMatrixCreation.AddFromRouteMatrix(this);
	    }

        private void DeleteCorruptFile()
        {
            try
            {
                if (!string.IsNullOrEmpty(_fileName))
                {
                    log.Error("Deleting corrupt file {0}.", GetPath());
                    // Deletion failures are only logged, so a leftover file is reported rather
                    // than thrown.
                    File.Delete(GetPath());
                }
            }
            catch (Exception reason)
            {
                log.Error("Unable to delete corrupt file {0}. {1}", GetPath(), reason.Message);
            }
        }

        /// <summary>
        /// Loads the saved file in place of calculating. It succeeds only if every current stop
        /// location appears in the file; the file's stops and slot numbering then replace the
        /// current ones and every row is copied through CopyTriangle. oldStops returns the file's
        /// stops so the caller can merge them when loading fails.
        /// </summary>
        private bool PopulateStopsWithFileMatrix(out RouteStop[] oldStops)
        {
            try
            {
                var matrixStops = new RouteStop[0];
                int locationsCount;
                var matrixLocations = new Dictionary<LatLon, int>();

                // Open fills the location count, the location-to-slot map and the stop list from
                // the file; a null result means it could not be opened.
                var matrixLookUp = MatrixFile.Open(GetPath(), out locationsCount, ref matrixLocations, ref matrixStops);

                oldStops = matrixStops;

                if(matrixLookUp == null)
                {                    
                    return false;
                }

                // The file holds only locations, so a stop counts as missing when no stop of the
                // file has its location.
                var missingStops = ArrayUtils.FindAll<RouteStop>(stops, route => !ArrayUtils.Exists<RouteStop>(matrixStops, m => m.Location == route.Location));

                // A single missing location rejects the whole file, and the caller then
                // recalculates.
                if (missingStops.Length != 0)
                {
                    return false;
                }

                var oldPartition = partition;
                var previousStops = stops;
                var oldLocations = _locations;

                // The file's slot numbering is adopted, and current stops may be only part of it.
                _locations = matrixLocations;
                stops = matrixStops;

                // A full range makes CopyTriangle treat every row as new and take every cell from
                // the file.
                startSlot = 0;
                endSlot = (uint)(locationsCount - 1);

                // All loaded slots go into partition 0.
                partition = new int[Size];

                // With one partition this list is 0 to Size minus 1, so calculator indices equal
                // slots during the traversal.
                _stopSlots = PartitionedStops()[0];

                // Grows the in-memory arrays to the file's size; in file mode this does nothing.
                ResizeDistanceAndTimeMatrix(locationsCount);

                FastRouteMatrixSettings oldSettings;

                bool calculateRes = matrixLookUp.TraverseAll(new RowCalculatedHandler(CopyTriangle), out oldSettings);

                if (!calculateRes)
                {
                    // A failed traversal restores the previous stops, partitions and map; rows
                    // already copied stay.
                    partition = oldPartition;
                    _locations = oldLocations;
                    stops = previousStops;
                }

                _stopSlots = null;
                // Applies the vehicle setting stored in the file, which may switch
                // residential-street avoidance.
                ExtraSettings = oldSettings;

                return calculateRes;
            }
            catch (Exception)
            {
                // On any exception the caller gets no stops to merge and a false result.
                oldStops = new RouteStop[0];
                return false;
            }
        }

        /// <summary>
        /// Makes a rows-by-rows matrix filled with the default value and copies the overlapping
        /// block of the old one. Example: 2x2 grown to 3 keeps the four old cells and fills row 2
        /// and column 2 with the default.
        /// </summary>
        private void ResizeMatrix<T>(int rows, ref T[][] matrix, T defaultValue)
        {
            var result = (T[][])matrix.Clone();
            matrix = new T[rows][];

            var min = result.Length < rows ? result.Length : rows;

            for (int i = 0; i < rows; i++)
            {
                matrix[i] = new T[rows];
                Fill(matrix[i], defaultValue);

                if (i < result.Length && result[i] != null)
                {
                    for (int j = 0; j < min; j++)
                    {
                        matrix[i][j] = result[i][j];
                    }
                }
            }
        }

        private void ResizeDistanceAndTimeMatrix(int rows)
        {
            // File mode keeps no arrays, so there is nothing to size.
            if (!_keepMatrixInMemory)
            {
                return;
            }

            if (_costTypes.Contains(CostType.Distance))
            {
                ResizeMatrix(rows, ref _distances, EmptyDistance);
            }
            else
            {
                // Cost types not in use get empty arrays, which frees any earlier rows.
                _distances = new double[0][];
            }

            if (_costTypes.Contains(CostType.Time))
            {
                ResizeMatrix(rows, ref _times, EmptyTime);
            }
            else
            {
                _times = new double[0][];
            }

            if (_costTypes.Contains(CostType.Penalty))
            {
                ResizeMatrix(rows, ref _penalties, EmptyPenalty);
            }
            else
            {
                _penalties = new uint[0][];
            }
        }

        private void DeleteTmpFile()
        {
            // Deleted and forgotten together so CreateTmpFile can make a new one.
            File.Delete(_vmatrix.FilePath);
            _vmatrix = null;
        }

        private string GetPath()
        {
            // Joins the Path setting with the stored name, which already carries ".gb".
            return System.IO.Path.Combine(_path, _fileName);
        }

        private void CreateTmpFile()
        {
            // Only needed when rows are streamed to disk; an existing temporary file is reused
            // within the run.
            if (!string.IsNullOrEmpty(_fileName) && _vmatrix == null && !_keepMatrixInMemory)
            {
                var guid = Guid.NewGuid().ToString();
                // The GUID prefix keeps temporary files apart when several matrices share a path
                // and file name.
                var tmpFileName = System.IO.Path.Combine(_path, guid + _fileName + ".tmp");
                // Sized to the slot count at creation and tagged with the vehicle settings.
                _vmatrix = MatrixFile.Create(tmpFileName, Size, 5);
                _vmatrix.SetVehicleSpec(_vehicleSpec);
            }
        }
        
        /// <summary>
        /// Lists slot numbers per partition in ascending slot order; like GetOrderedLocations, it
        /// needs partition numbers from 0 to count minus 1.
        /// </summary>
        private List<int>[] PartitionedStops()
        {
            int[] distinctPartitions = ArrayUtils.Distinct(partition);
            var result = new List<int>[distinctPartitions.Length];

            for (int i = 0; i < result.Length; ++i)
            {
                result[i] = new List<int>();
            }

            for (int i = 0; i < partition.Length; ++i)
            {
                var currentPartition = partition[i];
                result[currentPartition].Add(i);
            }

            return result;
        }

        /// <summary>
        /// Checks that the saved file can be opened and fully traversed, using a handler that
        /// ignores rows; any exception, including a missing file, gives false.
        /// </summary>
        private bool ValidateMatrix()
        {
            try
            {
                int aStops;
                var astops = new RouteStop[0];
                var alocations = new Dictionary<LatLon, int>();
                FastRouteMatrixSettings oldsettings;

                var traverser = MatrixFile.Open(GetPath(), out aStops, ref alocations, ref astops);

                return traverser.TraverseAll((sender, args) => { }, out oldsettings);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the current calculator once per partition. It builds the valid stops of the
        /// partition with their slot mapping, finds the calculator index range covering the
        /// requested slots and asks for those rows, which return through CopyTriangle.
        /// </summary>
        private void AddMatrix(uint wholePartitionStart, uint wholePartitionEnd)
        {
            if (!_keepMatrixInMemory && !string.IsNullOrEmpty(_fileName))
            {
                // A partial update without memory keeps old rows only through the file. If the
                // file cannot be traversed, the pass widens to every slot and the file is deleted.
                if (wholePartitionStart != 0 || (int)wholePartitionEnd != Size - 1)
                {
                    if (!ValidateMatrix())
                    {
                        startSlot = 0;
                        wholePartitionStart = 0;
                        endSlot = (uint)(Size - 1);
                        wholePartitionEnd = (uint)(Size - 1);
                        log.Error("Unable to read RouteMatrix file.");
                        DeleteCorruptFile();
                    }
                }
            }

            var p = PartitionedStops();

            for (uint i = 0; i < p.Length; ++i)
            {
                var partition = p[(int)i];
                // CopyTriangle reads this mapping, so it must stay in place while this partition's
                // rows are delivered.
                _stopSlots = new List<int>();

                var newStops = new List<RouteStop>();
                int start = -1;
                int end = -1;

                for (int j = 0; j < partition.Count; ++j)
                {
                    RouteStop route = stops[partition[j]];

                    if (route.Location.IsValid)
                    {
                        newStops.Add(route);
                        _stopSlots.Add(partition[j]);
                    }
                    else
                    {
                        // A stop with an invalid location is not sent to the calculator and gets a
                        // placeholder row instead.
                        ProcessRow(partition[j], route.Location);
                    }

                    // start is the first calculator index whose slot is at least the range start.
                    // Example: partition slots [0, 1, 2, 7, 8, 9] with range 7 to 9 give start 3
                    // and end 5.
                    if (start == -1 && wholePartitionStart <= partition[j])
                    {
                        start = _stopSlots.Count - 1;
                    }

                    // end keeps moving to the last calculator index whose slot is not beyond the
                    // range end.
                    if (wholePartitionEnd >= partition[j])
                    {
                        end = _stopSlots.Count - 1;
                    }
                }

                // A partition lying wholly before or after the range leaves one index at -1 and is
                // skipped.
                if (start != -1 && end != -1)
                {
                    var newStopsArray = newStops.ToArray();
                    // The partition index is passed so the calculator can tell partitions apart.
                    _fastRouteMatrix.CalculateRows(newStopsArray, (uint) start, (uint) end, i);
                }
            }

            _stopSlots = null;
        }

        /// <summary>
        /// Builds or updates the matrix for the given slot range by trying each type in the
        /// fallback order. The first success sets Ready and raises completion; failures are
        /// collected and thrown together after the last type.
        /// </summary>
        private void CreateMatrix(Repository threadRepository, uint wholePartitionStart, uint wholePartitionEnd)
        {
            // Only one pass may run at a time; concurrent Create or Add calls throw instead of
            // waiting.
            if (_state == RouteMatrixState.Busy)
            {
                throw new FastRouteMatrixIsBusyException();
            }

            _state = RouteMatrixState.Busy;

            try
            {
                if (_keepMatrixInMemory)
                {
                    // Grows the arrays to Size while keeping values in earlier slots, so partial
                    // updates can reuse them.
                    ResizeDistanceAndTimeMatrix(Size);
                }
            }
            catch (Exception)
            {
                // Setup failures still leave the matrix Ready, raise completion with NoMatrix and
                // then rethrow.
                _type = RouteMatrixType.NoMatrix;
                _state = RouteMatrixState.Ready;
                OnMatrixCalculated();
                throw;
            }

            var strategy = _strategy ?? new RoutingStrategyFastest();
            // Needed when running on a factory thread, whose current repository would otherwise
            // differ from the caller's.
            Repository.CurrentThreadRepository = threadRepository;

            if (_costTypes.Contains(CostType.Penalty))
            {
                try
                {
                    // The transcoder is fetched before any type is tried, because every penalty
                    // cell produced needs it.
                    GetPenaltyTranscoder();
                }
                catch (Exception)
                {
                    _type = RouteMatrixType.NoMatrix;
                    _state = RouteMatrixState.Ready;
                    OnMatrixCalculated();
                    throw;
                }
            }

            // Collects each type's failure message in Data under the type name; it is thrown only
            // if every type fails.
            var exception = new RouteMatrixOperationNotSupportedException("Error while initializing FastRouteMatrix.");

            foreach (var type in _fallbackOrder)
            {
                try
                {
                    _type = type;
                    var vehicleSpec = _vehicleSpec;
                    // Progress restarts for each attempted type.
                    rowCounter = 0;
                    
                    lock (MatrixLocker)
                    {
                        OnMatrixCalculating(type);
                    }
                    
                    log.Info("Creating {0}...", type.ToString());

                    switch (type)
                    {
                        case RouteMatrixType.FileMatrix:
                            {
                                RouteStop[] oldStops;

                                // Loading a file is considered only with a file name and a full
                                // rebuild; otherwise the loop moves to the next type.
                                if (string.IsNullOrEmpty(_fileName))
                                {
                                    continue;
                                }
                                else if (wholePartitionStart != 0 || (int)wholePartitionEnd != Size - 1)
                                {
                                    continue;
                                }
                                else if (!PopulateStopsWithFileMatrix(out oldStops))
                                {
                                    // On a failed load the file is deleted, the file's stops are
                                    // merged in and the range widened to every slot. The exception
                                    // then moves to the next type, which rebuilds everything.
                                    DeleteCorruptFile();
                                    int[] stopSlots;
                                    AddStopsToPartition(oldStops, 0, out stopSlots);

                                    // Both the field and the parameter change, because later types
                                    // use the parameter as their range.
                                    startSlot = wholePartitionStart = 0;
                                    endSlot = wholePartitionEnd = (uint)(Size - 1);

                                    throw new InvalidOperationException("Unable to read FileRouteMatrix");
                                }
                            }
                            break;
                        case RouteMatrixType.ContractionHierarchyMatrix:
                            {
                                // Any unsupported option throws the not-supported exception, which
                                // is caught below and moves on to the next type.
                                if(string.IsNullOrEmpty(ChServer))
                                {
                                    throw new RouteMatrixOperationNotSupportedException("No ContractionHierarchyServer specified");
                                }

                                if(_obeyConstraints)
                                {
                                    throw new RouteMatrixOperationNotSupportedException("ContractionHierarchiesMatrix does not support specified ObeyConstraints property");
                                }

                                if (_maxStops != Int32.MaxValue)
                                {
                                    throw new RouteMatrixOperationNotSupportedException("ContractionHierarchiesMatrix does not support specified MaxStops property");
                                }

                                if(_currentTime != DateTime.MaxValue)
                                {
                                    throw new RouteMatrixOperationNotSupportedException("ContractionHierarchiesMatrix does not support specified CurrentTime property");
                                }

                                if(persist)
                                {
                                    throw new RouteMatrixOperationNotSupportedException("ContractionHierarchiesMatrix does not support specified Persist property");
                                }

                                if (_jourFile != String.Empty)
                                {
                                    throw new RouteMatrixOperationNotSupportedException("ContractionHierarchiesMatrix does not support specified JournalFileName property");
                                }

                                CreateTmpFile();

                                this._fastRouteMatrix = new CostMatrixCalculator(ChServer,
                                                                                 ChServerPort,
                                                                                 strategy,
                                                                                 vehicleSpec,
                                                                                 _maxCost,
                                                                                 CopyTriangle,
                                                                                 _costTypes.ToArray());
                                // This type always recalculates every slot regardless of the
                                // requested range.
                                AddMatrix(0, (uint)(Size - 1));
                            }
                            break;
                        case RouteMatrixType.MultiThreadMatrix:
                            {
                                if(persist && !_keepMatrixInMemory)
                                {
                                    // Persisting saves in-memory rows, so it requires memory mode.
                                    throw new RouteMatrixOperationNotSupportedException("KeepInMemory property must be set to true in order to create persistent matrix");
                                }

                                int numThreadsLocal = numThreads < 1 ? Environment.ProcessorCount : numThreads;

                                string tmpHash = CreateHash(stops);

                                // A readable state file for these exact stops replaces the
                                // in-memory values and skips calculation.
                                if(persist && ReadMatrixState(tmpHash))
                                {
                                    break;
                                }

                                CreateTmpFile();
                                this._fastRouteMatrix = new MultiThreadMatrixWorker(strategy,
                                                                                    vehicleSpec, 
                                                                                    _obeyConstraints, 
                                                                                    _currentTime,
                                                                                    (uint)numThreadsLocal, 
                                                                                    _maxCost, 
                                                                                    _maxStops, 
                                                                                    _locationsToCalculate, 
                                                                                    _splitThreshold, 
                                                                                    CopyTriangle,
                                                                                    _jourFile,
                                                                                    0.03f);

                                // Only this type honours a partial range, so appended stops are
                                // computed without redoing old rows.
                                AddMatrix(wholePartitionStart, wholePartitionEnd);
                                
                                if (persist)
                                {
                                    // Saved after a successful calculation under the stop hash,
                                    // for reuse by a later run.
                                    WriteMatrixState(tmpHash);
                                }                                    
                            }
                            break;
                        default:
                            // A type with no case here fails as not supported and the loop
                            // continues.
                            _type = RouteMatrixType.NoMatrix;                                     
                            _state = RouteMatrixState.Ready;
                            throw new RouteMatrixOperationNotSupportedException("There is no matrix that supports specified parameters");
                    }

                    // Ready is set before the event, so handlers can start another pass.
                    _state = RouteMatrixState.Ready;
                    OnMatrixCalculated();

                    return;
                }
                catch (RouteMatrixOperationNotSupportedException e)
                {
                    log.Info("Unable to create {0}. Operation not supported. {1}", type.ToString(), e.Message);
                    exception.Data[type.ToString()] = e.Message;
                    continue;
                }
                catch (InvalidOperationException e)
                {
                    log.Warn("Unable to create {0}. Invalid operation. {1}", type.ToString(), e.Message);
                    exception.Data[type.ToString()] = e.Message;
                    continue;
                }
                catch (Exception e)
                {
                    log.Error("Unable to create {0}. Error. {1}", type.ToString(), e.Message);
                    exception.Data[type.ToString()] = e.Message;
                    continue;
                }                
            }

            // Reached only when every type failed or the order was empty; listeners still get
            // completion before the aggregate is thrown.
            _type = RouteMatrixType.NoMatrix;
            _state = RouteMatrixState.Ready;
            OnMatrixCalculated();
            throw exception;
        }

	    #endregion

        #region Properties Management

        private void OnPropertySet(string property)
        {
            // Any value other than the enum default, set by the first creation call, locks the
            // configuration.
            if (_type != default(RouteMatrixType))
            {
                throw new InvalidOperationException("Unable to modify " + property + " property after initialization");
            }
        }

	    #endregion
        #region File Matrix

        /// <summary>
        /// Layout: version byte, cost type count and values, location count with latitude,
        /// longitude and slot for each, then time rows and distance rows when those types are in
        /// use. Penalties are not saved.
        /// </summary>
        private void WriteMatrixState(string hash)
        {
            using (var fileStream = File.Create(hash))
            using (var writer = new BinaryWriter(fileStream))
            {
                writer.Write((byte)_serializationOrdinal);

                writer.Write(_costTypes.Count);

                foreach (var costType in _costTypes)
                {
                    writer.Write((int)costType);
                }

                writer.Write(_locations.Count);

                // Dictionary order carries no meaning because each slot number is written
                // explicitly.
                foreach (var location in _locations)
                {
                    // ReadMatrixState reads these coordinates back with ReadDouble, so both sides
                    // must keep the same width.
                    writer.Write(location.Key.Lat);
                    writer.Write(location.Key.Lon);
                    writer.Write(location.Value);
                }

                if (_costTypes.Contains(CostType.Time))
                {
                    WriteRows(writer, _times);
                }

                if (_costTypes.Contains(CostType.Distance))
                {
                    WriteRows(writer, _distances);
                }
            }
        }

        /// <summary>
        /// Loads a file written by WriteMatrixState, replacing the cost types, the location map and
        /// the time and distance rows; the stops array is left as it is. Returns true only when the
        /// file exists and is read to the end.
        /// </summary>
        private bool ReadMatrixState(string hash)
        {
            try
            {
                if (File.Exists(hash))
                {
                    using (var fileStream = File.OpenRead(hash))
                    using (var reader = new BinaryReader(fileStream))
                    {
                        var serializer = Convert.ToInt32(reader.ReadByte());

                        // A different version byte means a different layout, so the caller
                        // recalculates.
                        if (serializer != _serializationOrdinal)
                        {
                            return false;
                        }

                        var costTypesCount = reader.ReadInt32();
                        var costTypes = new List<CostType>();

                        for (int i = 0; i < costTypesCount; i++)
                        {
                            costTypes.Add((CostType)reader.ReadInt32());
                        }

                        _costTypes = costTypes;

                        var locationsCount = reader.ReadInt32();
                        var locations = new Dictionary<LatLon, int>();

                        for (int i = 0; i < locationsCount; i++)
                        {
                            var lat = reader.ReadDouble();
                            var lon = reader.ReadDouble();
                            // A repeated location keeps the last slot read.
                            locations[new LatLon(lat, lon)] = reader.ReadInt32();
                        }

                        _locations = locations;

                        if (_costTypes.Contains(CostType.Time))
                        {
                            _times = ReadRows(reader);
                        }

                        if (_costTypes.Contains(CostType.Distance))
                        {
                            _distances = ReadRows(reader);
                        }
                    }

                    return true;
                }

            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Writes the row count, then for each row its length, or -1 for a row never filled,
        /// followed by its values.
        /// </summary>
        private static void WriteRows(BinaryWriter writer, double[][] rows)
        {
            writer.Write(rows.Length);

            foreach (var row in rows)
            {
                if (row == null)
                {
                    writer.Write(-1);
                    continue;
                }

                writer.Write(row.Length);

                foreach (var value in row)
                {
                    writer.Write(value);
                }
            }
        }

        private static double[][] ReadRows(BinaryReader reader)
        {
            // Rows read with a negative length stay null, mirroring rows written as null.
            var rows = new double[reader.ReadInt32()][];

            for (int i = 0; i < rows.Length; i++)
            {
                int length = reader.ReadInt32();

                if (length < 0)
                {
                    continue;
                }

                rows[i] = new double[length];

                for (int j = 0; j < length; j++)
                {
                    rows[i][j] = reader.ReadDouble();
                }
            }

            return rows;
        }

	    #endregion

        #region Context Implementation

        /// <summary>
        /// A slot for caller data; nothing in this class reads it.
        /// </summary>
        public object Context { get; set; }

        public LatLon[] GetAllLocations()
        {
            // Same list as GetFlatOrderedLocations, in slot order.
            return GetFlatOrderedLocations();
        }

        public void Initialize()
        {
        }
	    #endregion
        #region Implementation of IDisposable
        /// <summary>Dispose this object.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Disposes stuff.</summary>
        /// <param name="disposing">Shows if we need dispose managed resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return at once; disposing only sets the flag.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
        }

        #endregion

        /// <summary>
        /// An identifier for callers to set; nothing in this class reads it.
        /// </summary>
        public Guid? MatrixIdentifier { get; set; }
    }
}
