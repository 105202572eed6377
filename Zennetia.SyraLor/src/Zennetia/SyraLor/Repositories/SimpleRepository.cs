/*
 * Opens one packaged GBFS data file through native calls and turns its XML manifest into
 * per-country settings, bounding boxes, feature flags, custom tables, postcode and highway
 * patterns and, when the manifest lists them, C# geocoder extensions compiled at load time.
 * Construction runs Initialize, which reads the native id and file name, borrows geocoders from
 * any live instance with the same id, and then calls LoadData. LoadData reads the manifest before
 * the network builders, because the builders depend on post-processing names taken from the
 * manifest. Country-level indexes, grids, name lookups, state maps and normalization profiles are
 * created lazily on first request and cached per country. Static tables map repository ids to weak
 * references and cache compiled extension assemblies across instances. Validate recomputes an MD5
 * over the file's header, directory and entry data and compares it with the checksum stored in the
 * last 16 bytes.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Globalization;
using System.Threading;
using System.Xml;
using System.Reflection;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.Security;
using System.Diagnostics;

using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Navigation;
using Zennetia.SyraLor.Normalization;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Util;

namespace Zennetia.SyraLor.Repositories
{
	/// <summary>
	/// A repository backed by one GBFS file. Instances that share a native id share the geocoders
	/// found by the first one loaded, and Dispose releases the per-country native objects and
	/// removes the instance from the static id table.
	/// </summary>
	public class SimpleRepository : LocalRepository, IDisposable
	{
		/// <summary>
		/// Ms to wait before retrying opening a repository.
		/// </summary>
		private const uint OpenRetryInterval = 100;

		/// <summary>
		/// Number of times to retry opening a repository.
		/// </summary>
		private const uint OpenRetryCount = 32;

		/// <summary>
		/// Name of the file that lists the fixed-box network builders.
		/// </summary>
		private const string NetworkBuildersFileName = "networkbuilders.xml";

		/// <summary>
		/// Cached country profiles, by country.
		/// </summary>
		private Dictionary<Country, NormalizationProfile> normalizationProfiles = new Dictionary<Country, NormalizationProfile>();

		/// <summary>
		/// The kind of data in this repository.
		/// </summary>
		private NativeInterop.RepositoryDataKind dataKind;

		/// <summary>
		/// Local reference to the source file path.
		/// </summary>
		private string fileName;

		/// <summary>
		/// Id of this repository.
		/// </summary>
		private uint id;

		/// <summary>
		/// One slot per native route flag, sized in LoadData from the native count and filled
		/// lazily by GetRouteFlag(int).
		/// </summary>
		private RouteFlag[] routeFlags;

		/// <summary>
		/// The bounding boxes of this repository.
		/// </summary>
		private List<BoundingBox> boundingBoxes;

		/// <summary>
		/// The regions in this repository.
		/// </summary>
		private List<string> regions;

		/// <summary>
		/// The version of this repository.
		/// </summary>
		private string version;

		/// <summary>
		/// The copyright string for this repository.
		/// </summary>
		private string copyright;

		/// <summary>
		/// The name fo this repository.
		/// </summary>
		private string name;

		/// <summary>
		/// This repositories feature support flags.
		/// </summary>
		private FeatureSupport featureSupport;

		/// <summary>
		/// Does this repository have global data?
		/// </summary>
		private bool hasGlobalData;

		/// <summary>
		/// Has Dispose been called?
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Lock for the table of country regions.
		/// </summary>
		private object regionsLock = new object();

		/// <summary>
		/// Regions of each country, loaded on demand.
		/// </summary>
		private Dictionary<Country, List<string>> countryRegions;

		/// <summary>
		/// Postcode regular expression.
		/// </summary>
		private Dictionary<Country, Regex> postcodeRegexes = new Dictionary<Country, Regex>();

		/// <summary>
		/// The Countries.
		/// </summary>
		private Dictionary<Country, NativeInterop.NavigationSettings> countrySettings = new Dictionary<Country, NativeInterop.NavigationSettings>();

		/// <summary>
		/// The State mappings.
		/// </summary>
		private Dictionary<Country, Dictionary<string, string>> stateMaps = new Dictionary<Country, Dictionary<string, string>>();

		/// <summary>
		/// Maps a Country to the IGeoCoder registered for it. A new instance whose id is already
		/// alive starts from a copy of the existing instance's table instead of compiling
		/// extensions again.
		/// </summary>
		internal Hashtable geoCoders = new Hashtable();

		/// <summary>
		/// Transactional repositories opened from inner files, keyed by the lowercased inner file
		/// name and guarded by transactionalLock.
		/// </summary>
		private Dictionary<string, Zennetia.SyraLor.Transactional.TransactionalRepository> transactionalRepositories = new Dictionary<string, Zennetia.SyraLor.Transactional.TransactionalRepository>();

		/// <summary>
		/// Guards transactionalRepositories so that two callers asking for the same inner file do
		/// not both open it.
		/// </summary>
		private object transactionalLock = new object();

		/// <summary>
		/// Custom tables from the manifest, keyed by lowercased table name; indices are attached to
		/// these entries after all tables are read.
		/// </summary>
		private Dictionary<string, CustomTable> customTables = new Dictionary<string, CustomTable>();

		/// <summary>
		/// Named features, taken from the child elements of /manifest/features whose names parse as
		/// Feature values.
		/// </summary>
		private Set<Feature> features = new Set<Feature>();

		/// <summary>
		/// Route flags created for native handles, held weakly so an unused flag can be collected;
		/// read and written under padlock.
		/// </summary>
		private Dictionary<IntPtr, WeakReference> routeFlagsByHandle = new Dictionary<IntPtr, WeakReference>();

		/// <summary>
		/// Process-wide map from repository id to the live instance, held weakly so the table does
		/// not keep repositories alive. Initialize adds to it and Dispose removes from it, both
		/// under padlock.
		/// </summary>
		private static Dictionary<uint, WeakReference> repositoriesById = new Dictionary<uint, WeakReference>();

		/// <summary>
		/// Compiled extension assemblies shared by all instances, keyed by the string
		/// BuildExtensions builds from file name, references and source hash codes; locked on
		/// itself.
		/// </summary>
		private static Dictionary<string, Assembly> compiledExtensions = new Dictionary<string, Assembly>();

		/// <summary>
		/// Fixed set of countries, built once per process and shared by every instance.
		/// </summary>
		private static Set<Country> shapeFileCountries = new Set<Country>()
		{
			Country.Anguilla,
			Country.AntiguaandBarbuda,
			Country.Australia,
			Country.Bahamas,
			Country.Bangladesh,
			Country.Barbados,
			Country.Bermuda,
			Country.Bhutan,
			Country.Botswana,
			Country.Brunei,
			Country.CaymanIslands,
			Country.CookIslands,
			Country.Cyprus,
			Country.Dominica,
			Country.EastTimor,
			Country.FalklandIslands,
			Country.FijiIslands,
			Country.Grenada,
			Country.GuernseyandAlderney,
			Country.Guyana,
			Country.HongKong,
			Country.India,
			Country.Indonesia,
			Country.Ireland,
			Country.Jamaica,
			Country.Japan,
			Country.Jersey,
			Country.Kenya,
			Country.Kiribati,
			Country.Lesotho,
			Country.Macau,
			Country.Malawi,
			Country.Malaysia,
			Country.Maldives,
			Country.Malta,
			Country.Mauritius,
			Country.Montserrat,
			Country.Mozambique,
			Country.Namibia,
			Country.Nauru,
			Country.Nepal,
			Country.NewZealand,
			Country.Niue,
			Country.NorfolkIsland,
			Country.Pakistan,
			Country.PapuaNewGuinea,
			Country.SaintHelena,
			Country.SaintKittsandNevis,
			Country.SaintLucia,
			Country.SaintVincentandTheGrenadines,
			Country.Samoa,
			Country.Seychelles,
			Country.Singapore,
			Country.SolomonIslands,
			Country.SouthAfrica,
			Country.SriLanka,
			Country.Suriname,
			Country.Swaziland,
			Country.Tanzania,
			Country.Thailand,
			Country.Tokelau,
			Country.Tonga,
			Country.TrinidadTobago,
			Country.TurksandCaicosIslands,
			Country.Tuvalu,
			Country.Uganda,
			Country.UK,
			Country.VirginIslandsoftheUnitedStates,
			Country.Zambia,
			Country.Zimbabwe
		};

		/// <summary>
		/// The vendor name of the data.
		/// </summary>
		private string vendorName = string.Empty;

		/// <summary>
		/// The vendor version of the data.
		/// </summary>
		private string vendorVersion = string.Empty;

		/// <summary>
		/// Extra GB4 Post Process information.
		/// </summary>
		private string postProcessingInfo = string.Empty;

		/// <summary>
		/// Information about the GB4 GBFS file.
		/// </summary>
		private string fileInfo = string.Empty;

		/// <summary>
		/// Datasets of each country.
		/// </summary>
		private Dictionary<Country, NativeInterop.CountryData> countryDatasets = new Dictionary<Country, NativeInterop.CountryData>();

		/// <summary>
		/// Guards countryDatasets, including the replacement of the dictionary in ClearCountryData.
		/// </summary>
		private readonly object countryDatasetsLock = new object();
		/// <summary>
		/// Autocomplete data of each country.
		/// </summary>
		private Dictionary<Country, NativeInterop.AutocompleteCore> countryGrids = new Dictionary<Country, NativeInterop.AutocompleteCore>();

		/// <summary>
		/// Guards countryGrids, including the replacement of the dictionary in ClearCountryData.
		/// </summary>
		private readonly object countryGridsLock = new object();
		/// <summary>
		/// Name indices of each country.
		/// </summary>
		private Dictionary<Country, NativeInterop.NameIndex> countryLookups = new Dictionary<Country, NativeInterop.NameIndex>();

		/// <summary>
		/// Name lookups per country, created on first use; locked on the dictionary itself.
		/// </summary>
		private Dictionary<Country, NativeInterop.NameLookup> countryReaders = new Dictionary<Country, NativeInterop.NameLookup>();

		/// <summary>
		/// Opens the file natively before the base constructor runs, then loads the manifest
		/// through Initialize.
		/// </summary>
		public SimpleRepository(string gbfsFile)
			: base(OpenRepository(gbfsFile))
		{
			Initialize();
		}

		internal SimpleRepository(IntPtr handle)
			: base(handle)
		{
			Initialize();
		}

		/// <summary>
		/// Only records the id. No handle is passed to the base class and Initialize is not called,
		/// so no manifest data is loaded and the loaded fields keep their initial values.
		/// </summary>
		internal SimpleRepository(uint repositoryId)
		{
			Id = repositoryId;
		}

		/// <summary>
		/// Opening is serialized under the shared padlock. The absolute path is passed as a
		/// one-element path list with a count of 1, together with OpenRetryCount and
		/// OpenRetryInterval.
		/// </summary>
		private static IntPtr OpenRepository(string gbfsFile)
		{
			lock (padlock)
			{
				return NativeInterop.RepositoryNative.OpenDesktopRepository(
					new string[] { Path.GetFullPath(gbfsFile) }, 1, OpenRetryCount,
					OpenRetryInterval);
			}
		}

		/// <summary>
		/// Opens the same base file name in several directories as alternative paths in one native
		/// call, in the order given. For example, base name data.gbfs with directories A and B
		/// yields the absolute paths of A/data.gbfs and B/data.gbfs. The new instance's Initialize
		/// takes padlock again on the same thread, which Monitor allows.
		/// </summary>
		public static SimpleRepository CreateFailoverRepository(string gbfsBaseame, uint nbRetry, uint retryInterval,
		                                                        params string[] failoverDirectories)
		{
			var baseFileName = gbfsBaseame;
			var paths = ArrayUtils.ConvertAll(failoverDirectories,
				                              directory => Path.GetFullPath(Path.Combine(directory, baseFileName)));
			lock (padlock)
			{
				var handle = NativeInterop.RepositoryNative.OpenDesktopRepository(paths, paths.Length, nbRetry, retryInterval);
				return new SimpleRepository(handle);
			}
		}

		/// <summary>
		/// Must run once, right after the base class holds the native handle. Under padlock, an
		/// existing live instance with the same id lends its geocoders, and LoadData is told so
		/// that it skips compiling extensions. Only then is this instance registered, replacing the
		/// older weak reference for that id.
		/// </summary>
		private void Initialize()
		{
			lock (padlock)
			{
				Id = NativeInterop.RepositoryNative.GetRepositoryId(Native);
				fileName = NativeInterop.NativeMemory.PtrToString(NativeInterop.RepositoryNative.GetFilename(Native));
				
				SimpleRepository existing = null;
				WeakReference reference;
				if (repositoriesById.TryGetValue(Id, out reference))
				{
					existing = reference.Target as SimpleRepository;
				}
				if (existing != null)
				{
					// Hashtable.Clone makes a shallow copy, so both instances hold the same
					// geocoder objects in separate tables.
					geoCoders = existing.geoCoders.Clone() as Hashtable;
				}
				LoadData(existing != null);
				repositoriesById[Id] = new WeakReference(this);

				
				// Also records the instance, weakly, in the base-class table keyed by native
				// handle.
				nativeRepositories[Native] = new WeakReference(this);
			}
		}

		public override string ToString()
		{
			return Path.GetFileNameWithoutExtension(fileName);
		}

		/// <summary>
		/// A coarse test. If any of this repository's boxes intersects bb, all of its countries are
		/// returned, not only those inside bb. With no intersection, or with no boxes, the result
		/// is empty.
		/// </summary>
		public override Country[] GetCountriesIn(BoundingBox bb)
		{
			foreach (var box in boundingBoxes)
			{
				if (box.Intersects(bb))
				{
					return Countries;
				}
			}
			return new Country[0];
		}

		/// <summary>
		/// Returns a copy, so callers cannot change the stored list.
		/// </summary>
		public override BoundingBox[] BoundingBoxes
		{
			get { return boundingBoxes.ToArray(); }
		}

		internal override NativeInterop.RepositoryDataKind DataKind
		{
			get { return dataKind; }
		}

		/// <summary>
		/// Reading the id after Dispose throws ObjectDisposedException, which is why Dispose reads
		/// Id before it sets disposed.
		/// </summary>
		[Unobfuscated]
		internal virtual uint Id
		{
			get
			{
				if (disposed)
				{
					throw new
						ObjectDisposedException("This repository has already been disposed!");
				}
				return id;
			}
			private set { id = value; }
		}

		public string FileName
		{
			get { return fileName; }
		}

		/// <summary>
		/// Returns a pattern only if one is already stored for this exact country, otherwise null.
		/// Unlike GetPostcodeRegex, it creates no normalization profile.
		/// </summary>
		internal Regex TryGetPostcodeRegex(Country country)
		{
			Regex regex;
			if (postcodeRegexes.TryGetValue(country, out regex))
			{
				return regex;
			}
			return null;
		}

		/// <summary>
		/// Goes through the country's normalization profile, which is created on first use and
		/// throws DataProblemException for a country missing from the manifest.
		/// </summary>
		internal Regex GetPostcodeRegex(Country country)
		{
			return GetNormalizationProfile(country).PostcodeRegex;
		}

		/// <summary>
		/// Indexes countrySettings directly, so a country not in the manifest throws
		/// KeyNotFoundException.
		/// </summary>
		internal Regex GetHighwayRegex(Country country)
		{
			return countrySettings[country].AddressPattern;
		}

		/// <summary>
		/// Returns the live instance for the id while its weak reference still points to one.
		/// Otherwise it asks the native layer for the repository with that id and wraps the handle
		/// in a new instance, whose Initialize registers it. Lookup and creation both run under
		/// padlock, so two callers cannot both create an instance for one id.
		/// </summary>
		internal static SimpleRepository GetById(uint repositoryId)
		{
			lock (padlock)
			{
				SimpleRepository repository;
				WeakReference reference;
				if (repositoriesById.TryGetValue(repositoryId, out reference))
				{
					repository = (SimpleRepository)reference.Target;
					if (repository != null)
					{
						return repository;
					}
				}
				return new SimpleRepository(NativeInterop.RepositoryNative.FindRepository((int)repositoryId));
			}
		}

		/// <summary>
		/// Sizes the route flag cache, then loads the manifest and, if present, the network
		/// builders. XML parse errors are wrapped in InvalidGBFSException, which names the failing
		/// inner file. hasGlobalData must be set before LoadManifest, because LoadBoundingBoxes
		/// reads HasGlobalData to choose between a whole-world box and the manifest boxes.
		/// </summary>
		private void LoadData(bool alreadyLoaded)
		{
			int routeFlagCount = NativeInterop.RepositoryNative.GetRouteFlagCount(Native);
			routeFlags = new RouteFlag[routeFlagCount];

			hasGlobalData = HasFile("globalpoly0.gbd");

			try
			{
				LoadManifest(alreadyLoaded);
			}
			catch (XmlException manifestException)
			{
				throw new InvalidGBFSException(fileName + " is corrupted.", manifestException,
				                               "manifest.xml");
			}
			if (HasNetworkBuilders())
			{
				try
				{
					LoadNetworkBuilders();
				}
				catch (XmlException buildersException)
				{
					throw new InvalidGBFSException(fileName + " is corrupted.", buildersException, NetworkBuildersFileName);
				}
			}

			hasGlobalData = HasFile("globalpoly0.gbd");
		}

		/// <summary>
		/// The version of this GBFS.
		/// </summary>
		public string Version
		{
			get { return version; }
		}

		/// <summary>
		/// The Dataset name.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// A missing node yields an empty string rather than null, so the dataset text fields hold
		/// strings after ReadDatasetInfo.
		/// </summary>
		private string ReadNodeText(XmlDocument document,
		                            string xpath)
		{
			var node = document.SelectSingleNode(xpath);
			if (node == null)
			{
				return string.Empty;
			}
			return node.InnerText;
		}

		private bool HasNetworkBuilders()
		{
			return HasFile(NetworkBuildersFileName);
		}

		/// <summary>
		/// Needs postProcessingInfo, so it must run after LoadManifest. Builders are sorted by
		/// radius in ascending order, and the SortedList throws ArgumentException when two builders
		/// share a radius. The countdown passed to native says how many builders remain after each
		/// one: radii 5, 10 and 20 are sent with 2, 1 and 0.
		/// </summary>
		private void LoadNetworkBuilders()
		{
			var document = new XmlDocument();
			// A null resolver stops the parser from fetching external resources, such as DTDs,
			// that the document refers to.
			document.XmlResolver = null;
			using (var stream = new GBFSStream(Native, NetworkBuildersFileName))
			{
				document.Load(stream);
				var builders = new SortedList<int, string>();
				foreach (XmlNode node in document.SelectNodes("networkbuilders/fixedbox"))
				{
					// int.Parse uses the current culture and throws on a non-numeric radius.
					var radius = int.Parse(node.Attributes.GetNamedItem("radius").Value);
					var index = node.Attributes.GetNamedItem("index").Value;
					builders.Add(radius, index);
				}
				// True when any post-process name contains LinkClassification; ReadDatasetInfo
				// joined those names with '|'.
				var hasLinkClassification = PostProcessingInfo.IndexOf("LinkClassification") != -1;
				var remaining = builders.Count;
				foreach (var builder in builders)
				{
					NativeInterop.RepositoryNative.RegisterFixedBoxNetworkBuilder(Native, builder.Value, builder.Key, --remaining, hasLinkClassification);
				}
			}
		}

		/// <summary>
		/// Load the Manifest document, reading the dataset info, Country data and extensions.
		/// </summary>
		/// <param name="alreadyLoaded">True when another instance has already loaded this repository.</param>
		private void LoadManifest(bool alreadyLoaded)
		{
			var manifest = new XmlDocument();
			manifest.XmlResolver = null;
			using (var stream = new GBFSStream(Native, "manifest.xml"))
			{
				manifest.Load(stream);
			}
			
			// The signature is checked before any data is read from the manifest. LoadCountries
			// must come before LoadPostcodeRegex, which sets a default pattern only when no
			// country supplied one and picks the first country loaded. Extensions are compiled
			// only for the first instance of an id, because later instances already hold its
			// geocoders.
			VerifyManifestSignature(manifest);
			ReadDatasetInfo(manifest);
			LoadBoundingBoxes(manifest);
			LoadFeatureSupport(manifest);
			LoadCustomTables(manifest);
			LoadCountries(manifest, alreadyLoaded);
			LoadRegions(manifest);
			LoadPostcodeRegex(manifest);
			if (!alreadyLoaded)
			{
				LoadExtensions(manifest);
			}
		}

		/// <summary>
		/// Reads the descriptive fields and derives dataKind from the dataset name. Post-process
		/// names come from the postprocessname attribute of each postprocess child. Children
		/// without that attribute are skipped, and the rest are joined with '|', for example
		/// Merge|LinkClassification.
		/// </summary>
		private void ReadDatasetInfo(XmlDocument manifest)
		{
			name = ReadNodeText(manifest,
			                    "/manifest/dataset");
			copyright = ReadNodeText(manifest,
			                         "/manifest/copyright");
			version = ReadNodeText(manifest,
			                       "/manifest/version");
			vendorName = ReadNodeText(manifest,
			                          "/manifest/vendorname");
			vendorVersion = ReadNodeText(manifest,
			                             "/manifest/vendorversion");
			var processNames = new List<string>();
			var infoNode = manifest.SelectSingleNode("/manifest/postprocessinginfo");
			if (infoNode != null)
			{
				foreach (XmlNode processNode in infoNode.SelectNodes("postprocess"))
				{
					var processName = processNode.Attributes["postprocessname"];
					if (processName != null)
					{
						processNames.Add(processName.Value);
					}
				}
			}
			dataKind = GetDataKind(name);
			postProcessingInfo = string.Join("|", processNames.ToArray());
		}

		/// <summary>
		/// The tests run in order and the first match wins. A name containing truck anywhere, in
		/// any case, is Truck even if it also ends with PointAddresses. Any name that matches none
		/// of the tests is Mode1.
		/// </summary>
		private NativeInterop.RepositoryDataKind GetDataKind(string datasetName)
		{
			NativeInterop.RepositoryDataKind kind;
			if (datasetName.ToLowerInvariant().Contains("truck"))
			{
				kind = NativeInterop.RepositoryDataKind.Truck;
			}
			else if (datasetName.Equals("RoadEdits", StringComparison.InvariantCultureIgnoreCase))
			{
				kind = NativeInterop.RepositoryDataKind.RoadEdits;
			}
			else if (datasetName.Equals("World Time Zones", StringComparison.InvariantCultureIgnoreCase))
			{
				kind = NativeInterop.RepositoryDataKind.TimeZones;
			}
			else if (datasetName.EndsWith("PointAddresses", StringComparison.InvariantCultureIgnoreCase))
			{
				kind = NativeInterop.RepositoryDataKind.PointAddresses;
			}
			else if (datasetName.Equals("Global Data", StringComparison.InvariantCultureIgnoreCase))
			{
				kind = NativeInterop.RepositoryDataKind.Mode0;
			}
			else
			{
				kind = NativeInterop.RepositoryDataKind.Mode1;
			}
			return kind;
		}

		/// <summary>
		/// Collects the name attribute of every /manifest/extension/reference element, skipping
		/// elements without one; these names become extra compiler references.
		/// </summary>
		private static ArrayList ReadManifestReferences(XmlDocument manifest)
		{
			var references = new ArrayList();
			foreach (XmlElement xmlElement in manifest.SelectNodes("/manifest/extension/reference"))
			{
				if (xmlElement.Attributes["name"] != null)
				{
					references.Add(xmlElement.Attributes["name"].Value);
				}
			}
			return references;
		}

		/// <summary>
		/// Rejects an entry that needs a newer library than syraLorVersion. Otherwise it accepts
		/// the entry when nothing is chosen yet for its base file, or when it is newer than the
		/// chosen one. With library 2.0 and entries 1.5, 2.1 and 1.8 for one base file, 1.8 ends up
		/// chosen: 2.1 is rejected and 1.8 beats 1.5.
		/// </summary>
		private static bool IsNewerExtension(Dictionary<string, XmlNode> selected,
		                                     XmlElement element, Version syraLorVersion)
		{
			var elementVersion = new Version(element.Attributes["version"].Value);
			if (syraLorVersion.CompareTo(elementVersion) < 0)
			{
				return false;
			}
			XmlNode xmlNode;
			if (!selected.TryGetValue(element.Attributes["basefilename"].Value, out xmlNode))
			{
				return true;
			}
			var selectedVersion = new Version(xmlNode.Attributes["version"].Value);
			return elementVersion.CompareTo(selectedVersion) > 0;
		}

		[Unobfuscated]
		internal static ArrayList ReadManifestExtensionFiles(XmlDocument manifest, Version syraLorVersion)
		{
			var files = new ArrayList();
			foreach (XmlElement xmlElement in manifest.SelectNodes("/manifest/extension/file"))
			{
				if (xmlElement.Attributes["name"] != null)
				{
					files.Add(xmlElement.Attributes["name"].Value);
				}
			}
			var newest = new Dictionary<string, XmlNode>();
			var xmlNodeList = manifest.SelectNodes("/manifest/extensionVersions/file");
			foreach (XmlElement versionElement in xmlNodeList)
			{
				if (IsNewerExtension(newest, versionElement, syraLorVersion))
				{
					newest[versionElement.Attributes["basefilename"].Value] = versionElement;
				}
			}
			foreach (XmlNode xmlNode in newest.Values)
			{
				if (files.Contains(xmlNode.Attributes["basefilename"].Value))
				{
					files[files.IndexOf(xmlNode.Attributes["basefilename"].Value)] = xmlNode.Attributes["name"].Value;
				}
				else
				{
					files.Add(xmlNode.Attributes["name"].Value);
				}
			}
			return files;
		}

		/// <summary>
		/// Loads the default postcode pattern.
		/// </summary>
		/// <param name="manifest">The manifest.</param>
		private void LoadPostcodeRegex(XmlDocument manifest)
		{
			if (postcodeRegexes.Count == 0)
			{
				var postcodeNode = manifest.SelectSingleNode("/manifest/postcode");
				var pattern = postcodeNode != null ? postcodeNode.InnerText.Trim() : string.Empty;
				if (pattern.Length == 0 && countrySettings.ContainsKey(Country.USA))
				{
					// Default: five digits with an optional two- or four-digit suffix, optionally
					// after a hyphen. For 12345-6789 the prefix is 12345 and the suffix 6789.
					pattern = "(?<prefix>[0-9]{5})(-?(?<suffix>[0-9]{2}([0-9]{2})?))?";
				}

				var firstCountry = Country.Unknown;
				// Takes the first key in enumeration order and stops.
				foreach (var country in countrySettings.Keys)
				{
					firstCountry = country;
					break;
				}

				if (pattern.Length > 0)
				{
					SetPostcodeRegex(firstCountry, pattern);
				}
				else
				{
					postcodeRegexes[firstCountry] = NativeInterop.PostcodeLookup.AnyPrefixRegex;
				}
			}
		}

		/// <summary>
		/// Region names in manifest order.
		/// </summary>
		private void LoadRegions(XmlDocument manifest)
		{
			regions = new List<string>();
			foreach (XmlNode node in manifest.SelectNodes("/manifest/regions/region"))
			{
				regions.Add(node.InnerText);
			}
		}

		/// <summary>
		/// Converts a row-major index to a column-major one. With rows 8 and columns 6, index 7 is
		/// row 1, column 1 and becomes 1*8+1 = 9; index 5 is row 0, column 5 and becomes 5*8+0 =
		/// 40.
		/// </summary>
		private static int TransposeIndex(int index, int rows,
		                                  int columns)
		{
			var row = index/columns;
			var column = index%columns;
			return column*rows + row;
		}

		/// <summary>
		/// Fills the native routing manifest for the country, then copies the driving side and
		/// speed unit into settings. The 48 speeds are read from a fixed buffer through a pointer
		/// to its first element. Each is converted from m/s to mph, doubled, and stored at its
		/// transposed index.
		/// </summary>
		private unsafe void LoadRoutingSettings(NativeInterop.NavigationSettings settings,
		                                        bool alreadyLoaded)
		{
			var manifest = default(RepositoryRoutingManifest);
			NativeInterop.RepositoryNative.InitRoutingManifest(Native, settings.Region,
			                                                   &manifest, alreadyLoaded);
			settings.TrafficSide = manifest.Side;
			settings.SpeedDisplayUnit = manifest.SpeedUnit;
			settings.SpeedLimits =
				new SpeedLimitTable(settings.SpeedDisplayUnit);
			var speeds = new double[48];
			for (var i = 0; i < 48; i++)
			{
				var index = TransposeIndex(i, 8, 6);
				speeds[index] = MathUtil.ConvertUnits((&manifest.Speeds.First)[i],
				                                      SpeedUnit.MetersPerSecond, SpeedUnit.MilesPerHour)*2;
			}
			var slt = '1';
			// The eight speed limits go into keys '1' through '8' of the table, in order.
			for (int k = 0; k < 8; k++)
			{
				settings.SpeedLimits[slt++] = (&manifest.SpeedLimits.First)[k];
			}
			// The profile keeps the unmanaged profile from the native manifest; Dispose later
			// disposes every country's profile.
			settings.Profile = new RoutingProfile(speeds, SpeedUnit.MilesPerHour, manifest.UnmanagedProfile);
		}

		/// <summary>
		/// Each /manifest/country element is processed fully before the next one. When the same
		/// country appears twice, ReadCountrySettings returns the same settings object, so the
		/// later element adds to or overwrites the earlier values.
		/// </summary>
		private void LoadCountries(XmlDocument manifest, bool alreadyLoaded)
		{
			foreach (XmlNode xmlNode in manifest.SelectNodes("/manifest/country"))
			{
				var settings = ReadCountrySettings(xmlNode);
				LoadRoutingSettings(settings, alreadyLoaded);
				LoadSignDirections(xmlNode, settings);
				LoadAliasLexicon(xmlNode, settings);
				LoadHighwayRegex(xmlNode, settings);
				LoadCountryPostcode(xmlNode, settings);
			}
		}

		/// <summary>
		/// The country name, addressconvention and units are parsed case-insensitively with
		/// Enum.Parse, which throws ArgumentException on unknown names. An absent optional
		/// attribute leaves the existing value unchanged.
		/// </summary>
		private NativeInterop.NavigationSettings ReadCountrySettings(XmlNode countryNode)
		{
			var country = (Country)Enum.Parse(typeof(Country), countryNode.Attributes["name"].Value, true);
			var settings = GetOrCreateSettings(country);

			
			var conventionAttribute = countryNode.Attributes["addressconvention"];
			if (conventionAttribute != null)
			{
				settings.Convention = (AddressConvention)Enum.Parse(typeof(AddressConvention), conventionAttribute.Value, true);
			}
			var unitsAttribute = countryNode.Attributes["units"];
			if (unitsAttribute != null)
			{
				settings.Units = (UnitSystem)Enum.Parse(typeof(UnitSystem), unitsAttribute.Value, true);
			}
			return settings;
		}

		/// <summary>
		/// An empty or missing per-country pattern leaves postcodeRegexes untouched, so
		/// LoadPostcodeRegex can still supply a default.
		/// </summary>
		private void LoadCountryPostcode(XmlNode countryNode, NativeInterop.NavigationSettings settings)
		{
			var postcodeNode = countryNode.SelectSingleNode("postcode");
			var pattern = postcodeNode != null ? postcodeNode.InnerText.Trim() : string.Empty;
			if (!string.IsNullOrEmpty(pattern))
			{
				SetPostcodeRegex(settings.Region, pattern);
			}
		}

		/// <summary>
		/// Anchors both ends so the whole input must match, and ignores case. An invalid pattern
		/// throws ArgumentException from the Regex constructor.
		/// </summary>
		private void SetPostcodeRegex(Country country, string pattern)
		{
			postcodeRegexes[country] =
				new Regex("^" + pattern + "$", Repository.DefaultRegexOptions | RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Anchored only at the start, so text after the match is allowed. With the default
		/// pattern, "hwy 12" and "I-95" both match, capturing 12 and 95 as hwyno.
		/// </summary>
		private static void LoadHighwayRegex(XmlNode countryNode,
		                                     NativeInterop.NavigationSettings settings)
		{
			var regexNode = countryNode.SelectSingleNode("ddgc_highwayregex");
			var pattern = regexNode != null ? regexNode.InnerText.Trim() : string.Empty;
			if (pattern.Length == 0)
			{
				pattern = "(SR|I|hwy|highway|fwy|co hwy|cohwy) *\\-? *(?<hwyno>[0-9]+)";
			}
			settings.AddressPattern = new Regex("^" + pattern, Repository.DefaultRegexOptions | RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// A repository-wide lexicon.alias.xml takes precedence over the aliases in the country
		/// element. Each country reads that file again into its own Lexicon.
		/// </summary>
		private void LoadAliasLexicon(XmlNode countryNode, NativeInterop.NavigationSettings settings)
		{
			var lexiconFile = "lexicon.alias.xml";
			if (FileExists(lexiconFile))
			{
				using (var fileStream = GetFileStream(lexiconFile))
				{
					settings.Extras = new NativeInterop.Lexicon(new NativeInterop.XmlLexiconSource(fileStream));
				}
			}
			else
			{
				settings.Extras = new NativeInterop.Lexicon(new NativeInterop.NodeLexiconSource(countryNode));
			}
		}

		/// <summary>
		/// Maps each child's direction attribute to a heading, and any other value maps to NONE.
		/// The first entry for a heading wins and later duplicates are ignored.
		/// </summary>
		private static void LoadSignDirections(XmlNode countryNode, NativeInterop.NavigationSettings settings)
		{
			var directionsNode = countryNode.SelectSingleNode("signdirections");
			if (directionsNode != null)
			{
				foreach (XmlNode xmlNode in directionsNode.ChildNodes)
				{
					AddressEx.HeadingEnum heading = AddressEx.HeadingEnum.NONE;
					switch (xmlNode.Attributes["direction"].Value)
					{
						case "North": heading = AddressEx.HeadingEnum.NORTH; break;
						case "South": heading = AddressEx.HeadingEnum.SOUTH; break;
						case "East": heading = AddressEx.HeadingEnum.EAST; break;
						case "West": heading = AddressEx.HeadingEnum.WEST; break;
					}
					if (!settings.HeadingNames.ContainsKey(heading))
					{
						settings.HeadingNames.Add(heading, xmlNode.Attributes["dironsign"].Value);
					}
				}
			}
		}

		/// <summary>
		/// Creates and stores settings the first time a country is seen, so from then on Countries
		/// includes it.
		/// </summary>
		private NativeInterop.NavigationSettings GetOrCreateSettings(Country country)
		{
			NativeInterop.NavigationSettings settings;
			if (!countrySettings.TryGetValue(country, out settings))
			{
				settings = new NativeInterop.NavigationSettings
				    	{
				    		Region = country
				    	};
				countrySettings[country] = settings;
			}
			return settings;
		}

		/// <summary>
		/// The custom section is read only after CheckCanUseAlchemy returns. Tables are loaded
		/// before indices because each index is added to its table, found by lowercased table name.
		/// An index naming a missing table throws KeyNotFoundException, and two indices with the
		/// same lowercased name on one table throw ArgumentException.
		/// </summary>
		private void LoadCustomTables(XmlDocument manifest)
		{
			var customNode = manifest.SelectSingleNode("/manifest/custom");
			if (customNode != null)
			{
				Zennetia.SyraLor.Internal.SyraLorLicense.CheckCanUseAlchemy();
				foreach (XmlElement tableElement in manifest.SelectNodes("/manifest/custom/table"))
				{
					LoadCustomTable(tableElement);
				}
				foreach (XmlElement xmlElement in manifest.SelectNodes("/manifest/custom/index"))
				{
					var index = new CustomIndex
					                  	{
					                  		Name = xmlElement.Attributes["name"].Value,
					                  		TableName = xmlElement.Attributes["table"].Value,
					                  		Type = xmlElement.Attributes["type"].Value,
					                  		Column = xmlElement.Attributes["column"].Value
					                  	};
					LoadIndexNormalizers(index, xmlElement);
					customTables[index.TableName.ToLower(CultureInfo.InvariantCulture)].Indices.Add(
						index.Name.ToLower(CultureInfo.InvariantCulture), index);
				}
			}
		}

		/// <summary>
		/// Adds one replacer per normalizer child, in document order, from its match and
		/// replacewith attributes.
		/// </summary>
		private void LoadIndexNormalizers(CustomIndex index,
		                                  XmlElement indexElement)
		{
			foreach (XmlElement xmlElement in indexElement.SelectNodes("normalizer"))
			{
				var item = new NativeInterop.RegexReplacer
				           	{
				           		Pattern = xmlElement.Attributes["match"].Value,
				           		ReplaceWith = xmlElement.Attributes["replacewith"].Value
				           	};
				index.AddNormalizer(item);
			}
		}

		/// <summary>
		/// A table with the same lowercased name as an earlier one replaces it. The column array is
		/// sized from the number of column nodes so that LoadCustomColumns can fill it by position.
		/// </summary>
		private void LoadCustomTable(XmlElement tableElement)
		{
			var key = tableElement.Attributes["name"].Value.ToLower();

		    var table = new CustomTable();
		    table.Name = tableElement.Attributes["name"].Value;
		    table.Type = tableElement.Attributes["datatype"].Value;
		    table.Columns = new CustomColumn[tableElement.SelectNodes("columns/column").Count];
		    table.Indices = new Dictionary<string, CustomIndex>();


			customTables[key] = table;
			LoadCustomColumns(tableElement, customTables[key]);
		}

		/// <summary>
		/// Fills the columns in document order, from position 0 up to the count that sized the
		/// array.
		/// </summary>
		private static void LoadCustomColumns(XmlElement tableElement,
		                                      CustomTable table)
		{
			var position = 0;
			foreach (XmlElement xmlElement in tableElement.SelectNodes("columns/column"))
			{
				var column = new CustomColumn();
			    column.Name = xmlElement.Attributes["name"].Value;
			    column.Type = xmlElement.Attributes["datatype"].Value;

				table.Columns[position] = column;
				position++;
			}
		}

		/// <summary>
		/// Each supports child that is present adds its flag. Feature names come from the element
		/// names under /manifest/features, and names that do not parse as Feature are skipped.
		/// </summary>
		private void LoadFeatureSupport(XmlDocument manifest)
		{
			featureSupport = FeatureSupport.SupportNone;
			if (manifest.SelectSingleNode("/manifest/supports/mapping") != null)
			{
				featureSupport |= FeatureSupport.SupportMapping;
			}
			if (manifest.SelectSingleNode("/manifest/supports/reversegeocoding") != null)
			{
				featureSupport |= FeatureSupport.SupportReverseGeocoding;
			}
			if (manifest.SelectSingleNode("/manifest/supports/geocoding") != null)
			{
				featureSupport |= FeatureSupport.SupportForwardGeocoding;
			}
			if (manifest.SelectSingleNode("/manifest/supports/routing") != null)
			{
				featureSupport |= FeatureSupport.SupportRouting;
			}
			var featuresNode = manifest.SelectSingleNode("/manifest/features");
			if (featuresNode != null)
			{
				Feature feature;
				foreach (XmlNode xmlNode in featuresNode.ChildNodes)
				{
					if (NativeInterop.EnumParser<Enum>.TryParse<Feature>(xmlNode.Name, out feature))
					{
						features.Add(feature);
					}
				}
			}
		}

		/// <summary>
		/// Reads HasGlobalData, which LoadData sets before the manifest is loaded. Manifest boxes
		/// store x as longitude and y as latitude; latitude is clamped to -90..90 and longitude is
		/// kept as given. A box is dropped only when both corners coincide, such as minx=maxx=5 and
		/// miny=maxy=7, so a box with zero width but some height is kept. The native side is then
		/// told whether any box exists.
		/// </summary>
		private void LoadBoundingBoxes(XmlDocument manifest)
		{
			boundingBoxes = new List<BoundingBox>();
			
			if (HasGlobalData)
			{
				boundingBoxes.Add(
					new BoundingBox
			    	{
			    		P1 = new LatLon(-90, -180),
			    		P2 = new LatLon(90, 180)
			    	});
			}
			else
			{
				foreach (XmlNode xmlNode in manifest.SelectNodes("/manifest/boundingbox"))
				{
					if (xmlNode != null)
					{
						var minX =
							double.Parse(xmlNode.Attributes["minx"].Value, NumberFormatInfo.InvariantInfo);
						var minY =
							double.Parse(xmlNode.Attributes["miny"].Value, NumberFormatInfo.InvariantInfo);
						var maxX =
							double.Parse(xmlNode.Attributes["maxx"].Value, NumberFormatInfo.InvariantInfo);
						var maxY =
							double.Parse(xmlNode.Attributes["maxy"].Value, NumberFormatInfo.InvariantInfo);
						if (minX != maxX || minY != maxY)
						{
							boundingBoxes.Add(new BoundingBox
							                  	{
							                  		P1 = new LatLon(
							                  			MathUtil.Clamp(minY, -90, 90), minX),
							                  		P2 = new LatLon(
							                  			MathUtil.Clamp(maxY, -90, 90), maxX)
							                  	});
						}
					}
				}
			}
			var hasBoundingBoxes = boundingBoxes.Count > 0;
			NativeInterop.RepositoryNative.SetHasBoundingBoxes(Native, hasBoundingBoxes);
		}

		/// <summary>
		/// The check runs only when the root element carries a non-empty signature attribute. That
		/// attribute is base64 PKCS#1 v1.5 over a SHA-1 hash of the root's InnerXml encoded as
		/// UTF-16 little-endian, verified with the key imported from the CSP blob. A mismatch
		/// throws InvalidGBFSException.
		/// </summary>
		private static void VerifyManifestSignature(XmlDocument manifest)
		{
			var signature = manifest.DocumentElement.GetAttribute("signature");
			if (!string.IsNullOrEmpty(signature))
			{
				var rsacryptoServiceProvider = new RSACryptoServiceProvider();
				
				rsacryptoServiceProvider.ImportCspBlob(
					new byte[]
					{
						/* MANIFEST_SIGNING_PUBLIC_KEY_BLOB */
					});

				var cryptoServiceProvider = new RSAPKCS1SignatureDeformatter(rsacryptoServiceProvider);
				cryptoServiceProvider.SetHashAlgorithm("SHA1");

				HashAlgorithm hashAlgorithm = new SHA1CryptoServiceProvider();
				using (hashAlgorithm)
				{
					var rgbHash =
						hashAlgorithm.ComputeHash(new UnicodeEncoding().GetBytes(manifest.DocumentElement.InnerXml));
					if (!cryptoServiceProvider.VerifySignature(rgbHash, Convert.FromBase64String(signature)))
					{
						throw new InvalidGBFSException("The GBFS Manifest is invalid.", "manifest.xml");
					}
				}
			}
		}

		/// <summary>
		/// True only when the country is in the manifest and its settings report IsInitialized.
		/// </summary>
		internal bool HasCountryFlag(Country country)
		{
			NativeInterop.NavigationSettings settings;
			return countrySettings.TryGetValue(country, out settings) && settings.IsInitialized;
		}

		internal NativeInterop.Lexicon GetAliasLexicon(Country country)
		{
			return countrySettings[country].Extras;
		}

		/// <summary>
		/// Location is empty when the library was loaded from bytes rather than from a file; the
		/// file is then searched for, and failing to find it throws RepositoryLoadException. The
		/// result is used as a compiler reference for extensions.
		/// </summary>
		private string GetAssemblyPath()
		{
			var fileToUse = Assembly.GetExecutingAssembly().Location;
			if (string.IsNullOrEmpty(fileToUse))
			{
				var pathsToTry = GetSearchPaths();
				var assemblyFileName = GetAssemblyFileName();
				fileToUse = FindFile(pathsToTry, assemblyFileName);
				if (string.IsNullOrEmpty(fileToUse))
				{
					throw new RepositoryLoadException(string.Format("Failed to find {0}", assemblyFileName));
				}
			}
			return fileToUse;
		}

		/// <summary>
		/// Tries the paths in order and returns the first hit, or null when nothing is found. Null
		/// or empty entries are skipped. An entry that is not an existing directory is treated as a
		/// file path and its directory is used, which is what the entry assembly location needs.
		/// </summary>
		private static string FindFile(List<string> paths, string fileToFind)
		{
			foreach (var path in paths)
			{
				if (!string.IsNullOrEmpty(path))
				{
					var candidate = path;
					if (!Directory.Exists(candidate))
					{
						candidate = Path.GetDirectoryName(candidate);
					}
					candidate = Path.Combine(candidate, fileToFind);
					if (File.Exists(candidate))
					{
						return candidate;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Falls back to syralor.net.dll when the executing assembly reports no name.
		/// </summary>
		private static string GetAssemblyFileName()
		{
			var text = "syralor.net.dll";
			var assemblyName = Assembly.GetExecutingAssembly().GetName();
			if (assemblyName != null && !string.IsNullOrEmpty(assemblyName.Name))
			{
				text = assemblyName.Name + ".dll";
			}
			return text;
		}

		/// <summary>
		/// Search order: native library path, registry bin directory, entry assembly location (when
		/// there is an entry assembly), then the current directory.
		/// </summary>
		private static List<string> GetSearchPaths()
		{
			var list = new List<string>();
			list.Add(GbInit.nativePath);
			list.Add(NativeInterop.NativeLibraryAttribute.GetRegistryBinDirectory());
			if (Assembly.GetEntryAssembly() != null)
			{
				list.Add(Assembly.GetEntryAssembly().Location);
			}
			list.Add(Environment.CurrentDirectory);
			return list;
		}

		/// <summary>
		/// Versioned extension entries are matched against this library's assembly version. When
		/// there are no extension files, nothing is compiled.
		/// </summary>
		private void LoadExtensions(XmlDocument manifest)
		{
			var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
			var extensionFiles = ReadManifestExtensionFiles(manifest, assemblyVersion);
			if (extensionFiles.Count > 0)
			{
				var references = ReadManifestReferences(manifest);
				BuildExtensions(extensionFiles, references);
			}
		}

		/// <summary>
		/// The cache key joins the repository file name, every reference and the hash code of each
		/// source, one per line, so repositories with identical inputs reuse one compiled assembly.
		/// Compiling happens inside the lock, so concurrent loads wait instead of compiling twice.
		/// A null result from CompileExtensions is cached too, while a compile error throws before
		/// anything is stored. Every type in the assembly is offered to RegisterExtensionType.
		/// </summary>
		private void BuildExtensions(ArrayList extensionFiles, ArrayList references)
		{
			AssemblyResolver.EnsureInitialized();
			var sources = ReadExtensionSources(extensionFiles);
			var stringBuilder = new StringBuilder();
			stringBuilder.AppendLine(FileName);
			foreach (string reference in references)
			{
				stringBuilder.AppendLine(reference);
			}
			foreach (string source in sources)
			{
				stringBuilder.AppendLine(source.GetHashCode().ToString());
			}
			var key = stringBuilder.ToString();
			Assembly assembly;
			lock (compiledExtensions)
			{
				if (!compiledExtensions.TryGetValue(key, out assembly))
				{
					var compilerParameters = CreateCompilerParameters(references, sources);
					assembly = compiledExtensions[key] = CompileExtensions(sources, compilerParameters);
				}
			}
			if (assembly != null)
			{
				foreach (var type in assembly.GetTypes())
				{
					RegisterExtensionType(type, fileName);
				}
			}
		}

		/// <summary>
		/// Hooks AppDomain.AssemblyResolve once, from the static constructor. Compiled extensions
		/// that reference the library by a name starting with syralor.net then resolve to this
		/// assembly; this handler returns null for all other names.
		/// </summary>
		internal static class AssemblyResolver
		{
			static AssemblyResolver()
			{
				AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
			}
			/// <summary>
			/// Calling this empty method makes sure the static constructor has run before
			/// extensions are compiled.
			/// </summary>
			public static void EnsureInitialized() {}
			private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
			{
				if (args.Name.StartsWith("syralor.net"))
				{
					return Assembly.GetExecutingAssembly();
				}
				return null;
			}
		}

		/// <summary>
		/// Reads 80-byte directory records, each with a 64-bit offset at byte 0 and a 64-bit length
		/// at byte 8, in the machine byte order BitConverter uses. For entry 2, the offset is at
		/// byte 160 and the length at byte 168.
		/// </summary>
		private class EntryIndex
		{
			private byte[] directory;

			public EntryIndex(byte[] directory)
			{
				this.directory = directory;
			}

			public long GetEntryOffset(int index)
			{
				return BitConverter.ToInt64(directory, index*80);
			}

			public long GetEntryLength(int index)
			{
				return BitConverter.ToInt64(directory, index*80 + 8);
			}
		}

		/// <summary>
		/// A compile error throws RepositoryLoadException from CheckCompilerResults. On
		/// FileLoadException it looks instead for a loaded type named
		/// ShapeFileImport.{country}HmmGeocoder for each repository country and returns the
		/// assembly of the first one found; Type.GetType without an assembly name searches only the
		/// calling assembly and mscorlib. If none is found the result is null.
		/// </summary>
		private Assembly CompileExtensions(string[] sources, CompilerParameters compilerParameters)
		{
			Assembly assembly = null;
			try
			{
				var compilerResults = new CSharpCodeProvider().CompileAssemblyFromSource(compilerParameters, sources);
				CheckCompilerResults(compilerResults);
				assembly = compilerResults.CompiledAssembly;
			}
			catch (FileLoadException)
			{
				foreach (Country country in Countries)
				{
					var value = string.Format("ShapeFileImport.{0}HmmGeocoder", country);
					var type = Type.GetType(value);
					if (type != null)
					{
						assembly = type.Assembly;
						break;
					}
				}
			}
			return assembly;
		}

		/// <summary>
		/// Warnings alone do not fail. With errors, the message names the repository file and lists
		/// every entry in the collection with its file, line and text.
		/// </summary>
		private void CheckCompilerResults(CompilerResults compilerResults)
		{
			if (compilerResults.Errors.HasErrors)
			{
				var stringBuilder = new StringBuilder();
				stringBuilder.AppendFormat("Error building extension in {0}\r\n{1} Errors:",
				                           fileName, compilerResults.Errors.Count);
				foreach (CompilerError compilerError in compilerResults.Errors)
				{
					stringBuilder.AppendFormat("\r\n{0}:{1} - {2}", compilerError.FileName, compilerError.Line,
					                           compilerError.ErrorText);
				}
				throw new RepositoryLoadException(stringBuilder.ToString());
			}
		}

		/// <summary>
		/// The defines let extension sources compile code conditionally on these capabilities.
		/// References are the base framework assemblies, this library's file and the manifest
		/// references, and the output is generated in memory.
		/// </summary>
		private CompilerParameters CreateCompilerParameters(ArrayList references, string[] sources)
		{
			var compilerParameters = new CompilerParameters();
			compilerParameters.CompilerOptions =
				"/define:TypeMapProviderSupported;StateMapProviderSupported;FieldValidationSupported;SubregionsSupported;FileExistsSupported;ConfidenceProfileSupported;TokenComparatorSupported";
			compilerParameters.ReferencedAssemblies.Add("System.dll");
			compilerParameters.ReferencedAssemblies.Add("mscorlib.dll");
			compilerParameters.ReferencedAssemblies.Add("System.Core.dll");
			compilerParameters.ReferencedAssemblies.Add(GetAssemblyPath());
			
			foreach (var assembly in references)
			{
				compilerParameters.ReferencedAssemblies.Add((string) assembly);
			}
			compilerParameters.GenerateInMemory = true;
			return compilerParameters;
		}

		/// <summary>
		/// Sources stay in the order of extensionFiles, which ReadManifestExtensionFiles fixed.
		/// Each inner file is opened by repository path, passed through the decryptor whether or
		/// not it is encrypted, and read whole as text.
		/// </summary>
		private string[] ReadExtensionSources(ArrayList extensionFiles)
		{
			var sources = new string[extensionFiles.Count];
			var enumerator = extensionFiles.GetEnumerator();
			var index = 0;
			while (enumerator.MoveNext())
			{
				var extensionFile = (string)enumerator.Current;
				using (var gbfsstream = new GBFSStream(fileName, extensionFile))
				{
					bool encrypted;
					var streamReader = new StreamReader(NativeInterop.MapStyleDecryptor.Decrypt(gbfsstream, out encrypted));
					sources[index] = streamReader.ReadToEnd();
					index++;
				}
			}
			return sources;
		}

		/// <summary>
		/// Prefers a constructor that takes the repository file path, then a parameterless one.
		/// Types with neither, and instances that are not IGeoCoder, are ignored, yet the chosen
		/// constructor runs for every such type the assembly exposes.
		/// </summary>
		private void RegisterExtensionType(Type type, string repositoryFile)
		{
			var constructor = type.GetConstructor(new[]
			                                      {
			                                      	typeof(string),
			                                      });
			object obj = null;
			if (constructor != null)
			{
				obj = constructor.Invoke(new object[]
				                         	{
				                         		repositoryFile,
				                         	});
			}
			else
			{
				constructor = type.GetConstructor(Type.EmptyTypes);
				if (constructor != null)
				{
					obj = constructor.Invoke(new object[0]);
				}
			}
			if (obj is IGeoCoder)
			{
				RegisterGeoCoderInstance((IGeoCoder) obj);
			}
		}

		/// <summary>
		/// One geocoder type per country: another instance of the same type replaces the first,
		/// while a different type throws TooManyGeocodersException.
		/// </summary>
		internal void RegisterGeoCoderInstance(IGeoCoder geoCoder)
		{
			if (geoCoders[geoCoder.Country] != null && !geoCoders[geoCoder.Country].GetType().Equals(geoCoder.GetType()))
			{
				throw new TooManyGeocodersException("Too many geocoders found for " + CountryToString.GetRawName(geoCoder.Country));
			}
			geoCoders[geoCoder.Country] = geoCoder;
		}

		/// <summary>
		/// Null when no geocoder is registered for the country.
		/// </summary>
		internal override IGeoCoder GetGeoCoder(Country country)
		{
			return (IGeoCoder) geoCoders[country];
		}

		/// <summary>
		/// Returns an empty array when the repository holds none of the countries, when bounds are
		/// given but miss every box, or when the inner file is absent. Otherwise the inner file is
		/// opened read-only through the outer!inner path once per lowercased name and cached, so
		/// later calls get the same object.
		/// </summary>
		internal override Zennetia.SyraLor.Transactional.TransactionalRepository[] GetTransactionalRepositories(
			string repositoryFile, bool option,
			Country[] countries, BoundingBox bounds)
		{
			if (!HasAnyCountry(countries) || (bounds != null && GetCountriesIn(bounds).Length == 0))
			{
				return new Zennetia.SyraLor.Transactional.TransactionalRepository[0];
			}
			lock (transactionalLock)
			{
				Zennetia.SyraLor.Transactional.TransactionalRepository repository;
				if (!transactionalRepositories.TryGetValue(repositoryFile.ToLower(), out repository))
				{
					if (HasFile(repositoryFile))
					{
						repository = new Zennetia.SyraLor.Transactional.TransactionalRepository(FileName + "!" + repositoryFile,
						                                                                        option, FileAccess.Read);
						transactionalRepositories[repositoryFile.ToLower()] = repository;
					}
					else
					{
						return new Zennetia.SyraLor.Transactional.TransactionalRepository[0];
					}
				}
				return new Zennetia.SyraLor.Transactional.TransactionalRepository[] { repository };
			}
		}

		/// <summary>
		/// A null or empty array counts as a match, so callers that do not filter by country get
		/// true; otherwise one country held here is enough.
		/// </summary>
		private bool HasAnyCountry(Country[] countries)
		{
			var result = ArrayUtils.IsNullOrEmpty((Array) countries);
			if (!result)
			{
				foreach (Country country in countries)
				{
					if (HasCountry(country))
					{
						result = true;
						break;
					}
				}
			}
			return result;
		}

		public Dictionary<string, CustomTable> CustomTables
		{
			get
			{
				return customTables;
			}
		}

		/// <summary>
		/// Every requested bit must be set, so asking for mapping and routing together needs both.
		/// </summary>
		public bool Supports(FeatureSupport feature)
		{
			return (featureSupport & feature) == feature;
		}

		internal bool HasFeature(Feature feature)
		{
			return features.Contains(feature);
		}

		/// <summary>
		/// Creates each flag on first request and keeps it. The flag id uses the index cut to 16
		/// bits, so 65537 becomes 1, while the native full flags still come from the whole index.
		/// </summary>
		internal RouteFlag GetRouteFlag(int index)
		{
			if (routeFlags[index] == null)
			{
				routeFlags[index] =
					new RouteFlag((int)Id,
					              NativeInterop.RepositoryNative.GetFullFlags(Native, index),
					              (uint)(ushort)index);
			}
			return routeFlags[index];
		}

		/// <summary>
		/// Cached per native handle under padlock. If the earlier flag was collected, a new one is
		/// made and replaces the cache entry.
		/// </summary>
		internal RouteFlag GetRouteFlag(IntPtr handle, int index)
		{
			RouteFlag routeFlag = null;
			lock (padlock)
			{
				WeakReference weakReference;
				if (routeFlagsByHandle.TryGetValue(handle, out weakReference))
				{
					routeFlag = (RouteFlag) weakReference.Target;
				}
				if (routeFlag == null)
				{
					routeFlag = new RouteFlag((int)Id, handle,
					                          (uint)(ushort)index);
					routeFlagsByHandle[handle] = new WeakReference(routeFlag);
				}
			}
			return routeFlag;
		}

		/// <summary>
		/// A one-element list holding this instance when it has the country, otherwise an empty
		/// list.
		/// </summary>
		public override List<SimpleRepository> GetRepositoriesForCountry(Country country)
		{
			var list = new List<SimpleRepository>();
			if (HasCountry(country))
			{
				list.Add(this);
			}
			return list;
		}	

		public override bool HasGlobalData
		{
			get { return hasGlobalData; }
		}

		/// <summary>
		/// Get the Default UnitSystem for the specified Country.
		/// </summary>
		/// <param name="country">The country to get the default unit system of.</param>
		/// <returns>The UnitSystem being used for <paramref name="country"/></returns>
		public UnitSystem GetUnitSystem(Country country)
		{
			NativeInterop.NavigationSettings settings;
			countrySettings.TryGetValue(country, out settings);
			if (settings != null)
			{
				return settings.Units;
			}
			return UnitSystem.Unknown;
		}

		/// <summary>
		/// Get the diving side type for the specified country.
		/// </summary>
		/// <param name="country">The country to get the driving side type of.</param>
		/// <returns>DrivingSide.LeftSide or DrivingSide.RightSide</returns>
		public override DrivingSide GetDrivingSide(Country country)
		{
			NativeInterop.NavigationSettings settings;
			countrySettings.TryGetValue(country, out settings);
			if (settings != null)
			{
				return settings.TrafficSide;
			}
			return DrivingSide.Unknown;
		}

		/// <summary>
		/// AddressConvention.Unknown for a country not in the manifest. Otherwise it returns the
		/// addressconvention attribute value, or the settings default when the attribute was
		/// absent.
		/// </summary>
		public virtual AddressConvention GetAddressConvention(Country country)
		{
			NativeInterop.NavigationSettings settings;
			countrySettings.TryGetValue(country, out settings);
			if (settings != null)
			{
				return settings.Convention;
			}
			return AddressConvention.Unknown;
		}

		/// <summary>
		/// Return a directional indicator for the country and heading.
		/// </summary>
		/// <returns>
		/// The sign text from the manifest, otherwise "N", "S", "E" or "W", or an empty string for other headings.
		/// </returns>
		internal string GetDirectionSign(AddressEx.HeadingEnum heading, Country country)
		{
			if (countrySettings.ContainsKey(country) && countrySettings[country].HeadingNames.ContainsKey(heading))
			{
				return countrySettings[country].HeadingNames[heading];
			}
			switch (heading)
			{
			case AddressEx.HeadingEnum.NORTH:
				return "N";
			case AddressEx.HeadingEnum.SOUTH:
				return "S";
			case AddressEx.HeadingEnum.EAST:
				return "E";
			case AddressEx.HeadingEnum.WEST:
				return "W";
			default:
				return string.Empty;
			}
		}

		/// <summary>
		/// Uses the culture of the country's alias lexicon; a country missing from countrySettings
		/// throws KeyNotFoundException.
		/// </summary>
		internal string FormatName(NameInformation nameInformation,
		                           Country country)
		{
			return
				FormatName(
					nameInformation, country,
					countrySettings[country].Extras.Culture);
		}

		internal string FormatName(NameInformation nameInformation,
		                           Country country, string culture)
		{
			return
				FormatNameParts(nameInformation.Prefix,
				                nameInformation.TypeBefore,
				                nameInformation.Basename, nameInformation.TypeAfter,
				                nameInformation.Suffix, country,
				                culture);
		}

		/// <summary>
		/// Prefix, type-before, type-after and suffix are each replaced by their default form from
		/// their own normalization index (Option1, Option2, Option4, Option8), while the base name
		/// goes through NormalizeText. Empty or null parts are dropped before joining with single
		/// spaces. For example, prefix "", base "Main" and type-after "St" with no substitutions
		/// give "Main St".
		/// </summary>
		internal string FormatNameParts(string prefix,
		                                string typeBefore, string basename,
		                                string typeAfter, string suffix,
		                                Country country, string culture)
		{
			var normalizationProfile = GetNormalizationProfile(country);
			var prefixName = GetDefaultName(prefix,
			                                normalizationProfile.GetNormIndexOfType(NormalizationProfile.SubstituteTypes.Option1),
			                                culture);
			var typeBeforeName = GetDefaultName(typeBefore,
			                                    normalizationProfile.GetNormIndexOfType(NormalizationProfile.SubstituteTypes.Option2),
			                                    culture);
			var baseName = NormalizeText(basename, country, culture);
			var typeAfterName = GetDefaultName(typeAfter,
			                                   normalizationProfile.GetNormIndexOfType(NormalizationProfile.SubstituteTypes.Option4),
			                                   culture);
			var suffixName = GetDefaultName(suffix,
			                                normalizationProfile.GetNormIndexOfType(NormalizationProfile.SubstituteTypes.Option8),
			                                culture);
			var stringArray = new[]
			                  	{
			                  		prefixName.Name,
			                  		typeBeforeName.Name,
			                  		baseName,
			                  		typeAfterName.Name,
			                  		suffixName.Name
			                  	};
			return string.Join(" ", ArrayUtils.FindAll(stringArray, part => !string.IsNullOrEmpty(part)));
		}

		internal string NormalizeText(string text, Country country)
		{
			return NormalizeText(text, country, "ENG");
		}

		/// <summary>
		/// Splits on comma, space and hyphen, then substitutes the first token from the Option2
		/// index and the last token from the Option4 index; middle tokens pass through unchanged.
		/// Every separator becomes a single space, so "Old-Mill Rd" becomes "Old Mill Rd" before
		/// substitution. Adjacent separators leave empty tokens and so produce double spaces. A
		/// single token is looked up in the Option2 index only.
		/// </summary>
		internal string NormalizeText(string text, Country country,
		                              string culture)
		{
			var normalizationProfile = GetNormalizationProfile(country);
			var array =
				text.Split(new[] { ',', ' ', '-' });
			if (array.Length > 1)
			{
				array[0] =
					GetDefaultName(array[0],
					               normalizationProfile.GetNormIndexOfType(NormalizationProfile.SubstituteTypes.Option2),
					               culture).Name;
				array[array.Length - 1] =
					GetDefaultName(array[array.Length - 1],
					               normalizationProfile.GetNormIndexOfType(NormalizationProfile.SubstituteTypes.Option4),
					               culture).Name;
			}
			else if (array.Length != 0)
			{
				array[0] =
					GetDefaultName(array[0],
					               normalizationProfile.GetNormIndexOfType(NormalizationProfile.SubstituteTypes.Option2),
					               culture).Name;
			}
			return string.Join(" ", array);
		}

		/// <summary>
		/// Exact-text lookup; text not in the index comes back unchanged.
		/// </summary>
		private CultureString GetDefaultName(string text, NormalizationIndex index, string culture)
		{
			NormalizationSet normalizationSet;
			if (index.TryGetValue(text, out normalizationSet))
			{
				return normalizationSet.GetDefault(culture);
			}
			return new CultureString(text);
		}

		/// <summary>
		/// Casts the native lookup result for the code to Country.
		/// </summary>
		internal Country GetCountryFromCode(int countryCode)
		{
			return (Country) NativeInterop.RepositoryNative.GetCountryById(Native, countryCode);
		}

		public string VendorName
		{
			get
			{
				return vendorName;
			}
		}

		public override string VendorVersion
		{
			get
			{
				return vendorVersion;
			}
		}

		public string PostProcessingInfo
		{
			get
			{
				return postProcessingInfo;
			}
		}

		/// <summary>
		/// Built on first read from vendor name, name, vendor version, version and post-processing
		/// info, skipping empty values and joining the rest with ", ". If all of them are empty,
		/// the result is empty and is rebuilt on every read.
		/// </summary>
		public string FileInfo
		{
			get
			{
				if (string.IsNullOrEmpty(fileInfo))
				{
					var list = new List<string> { VendorName, Name, VendorVersion, Version, PostProcessingInfo };
					list.RemoveAll(value => string.IsNullOrEmpty(value));
					fileInfo = string.Join(", ", list.ToArray());
				}
				return fileInfo;
			}
		}

		public override string CopyrightString
		{
			get { return copyright; }
		}

		/// <summary>
		/// Every country named in the manifest, in dictionary enumeration order.
		/// </summary>
		public override Country[] Countries
		{
			get { return ArrayUtils.ToArray<Country>(countrySettings.Keys); }
		}

		public override string[] Regions
		{
			get { return regions.ToArray(); }
		}

		/// <summary>
		/// A country counts as supported only when all three autocomplete files for it exist in the
		/// repository.
		/// </summary>
		internal override bool SupportsCountry(Country country)
		{
			return IsCountryLoadedEverywhere(country);
		}

		/// <summary>
		/// Creates one trie index per country on first request and returns it in a one-element
		/// array. An unsupported country gets an empty array and nothing is created.
		/// </summary>
		internal override NativeInterop.CountryData[] GetCountryDatasets(Country country)
		{
			NativeInterop.CountryData[] datasets;
			if (SupportsCountry(country))
			{
				lock (countryDatasetsLock)
				{
					if (!countryDatasets.ContainsKey(country))
					{
						countryDatasets[country] =
							new NativeInterop.LocationTrieIndex(Id, country);
					}
					datasets = new [] { countryDatasets[country] };
				}
			}
			else
			{
				return new NativeInterop.CountryData[0];
			}
			return datasets;
		}

		/// <summary>
		/// The geocoding licence is required only when a grid is first created; a cached grid is
		/// returned without the check.
		/// </summary>
		internal override NativeInterop.AutocompleteCore[] GetCountryGrids(Country country)
		{
			NativeInterop.AutocompleteCore[] grids;
			if (IsCountryAvailable(country))
			{
				lock (countryGridsLock)
				{
					if (!countryGrids.ContainsKey(country))
					{
						SyraLorLicense.RequireGeocoding();
						countryGrids[country] = new NativeInterop.AutocompleteCore(this, country);
					}
					grids = new[] { countryGrids[country] };
				}
			}
			else
			{
				return new NativeInterop.AutocompleteCore[0];
			}
			return grids;
		}

		/// <summary>
		/// Replaces any grid already stored for the country.
		/// </summary>
		internal void SetCountryRepository(NativeInterop.AutocompleteCore grid, Country country)
		{
			lock (countryGridsLock)
			{
				countryGrids[country] = grid;
			}
		}

		internal bool IsCountryAvailable(Country country)
		{
			return IsCountryLoadedEverywhere(country);
		}

		/// <summary>
		/// Locks on the dictionary itself and creates the index once per country.
		/// </summary>
		internal NativeInterop.NameIndex GetCountryLookup(Country country)
		{
			lock (countryLookups)
			{
				if (!countryLookups.ContainsKey(country))
				{
					countryLookups[country] = new NativeInterop.NameIndex(Id,
					                                                      country);
				}
				return countryLookups[country];
			}
		}

		internal NativeInterop.NameLookup GetCountryReader(Country country)
		{
			lock (countryReaders)
			{
				if (!countryReaders.ContainsKey(country))
				{
					countryReaders[country] = new NativeInterop.NameLookup(Id,
					                                                       country);
				}
				return countryReaders[country];
			}
		}

		/// <summary>
		/// True when normalization_profile.gbd exists in the repository.
		/// </summary>
		internal virtual bool HasNormalizationProfile
		{
			get { return HasFile("normalization_profile.gbd"); }
		}

		internal override bool IsCountryLoadedEverywhere(Country country)
		{
			var trieFile = NativeInterop.AutocompleteCore.GetTrieFileName(country);
			var trieRegionsFile = NativeInterop.AutocompleteCore.GetTrieRegionsFileName(country);
			var regionsFile = NativeInterop.AutocompleteCore.GetRegionsFileName(country);
			return HasFile(trieFile) && HasFile(trieRegionsFile) &&
			       HasFile(regionsFile);
		}

		/// <summary>
		/// The native result is an integer, and any non-zero value means the inner file exists.
		/// </summary>
		[Unobfuscated]
		internal virtual bool HasFile(string fileName)
		{
			return NativeInterop.RepositoryNative.HasFile(Native, fileName) != 0;
		}

		/// <summary>
		/// Inner files are addressed as outer!inner, and the database is opened read-only.
		/// </summary>
		private Zennetia.SyraLor.Database.DBConnection OpenDatabase(string databaseFile)
		{
			return new Zennetia.SyraLor.Database.DBConnection(fileName + "!" + databaseFile, Zennetia.SyraLor.Database.DBOpenFlags.OPEN_READONLY);
		}

		/// <summary>
		/// Runs once; later calls return immediately. With disposing true, it closes the
		/// transactional repositories, removes the id entry, disposes every routing profile and
		/// clears country data. Id is read before disposed is set because the getter throws
		/// afterwards, and the base class is disposed last.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}
			if (disposing)
			{
				foreach (var repository in transactionalRepositories.Values)
				{
					repository.Dispose();
				}
				lock (padlock)
				{
					repositoriesById.Remove(Id);
				}
				foreach (var settings in countrySettings.Values)
				{
					settings.Profile.Dispose();
				}
				ClearCountryData();
			}
			disposed = true;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Grids are dropped without being disposed, while each dataset is disposed before its
		/// dictionary is replaced. Each swap happens under its own lock.
		/// </summary>
		private void ClearCountryData()
		{
			lock (countryGridsLock)
			{
				countryGrids = new Dictionary<Country, NativeInterop.AutocompleteCore>();
			}
			lock (countryDatasetsLock)
			{
				foreach (var country in countryDatasets.Keys)
				{
					countryDatasets[country].Dispose();
				}
				countryDatasets = new Dictionary<Country, NativeInterop.CountryData>();
			}
		}

		/// <summary>
		/// Check if the given file exists in the GB4 file structure.
		/// </summary>
		/// <param name="file">The name of the file.</param>
		/// <returns>True if the file exists.</returns>
		internal bool FileExists(string file)
		{
			var result = NativeInterop.RepositoryNative.FileExists(Native, file);
			return result != 0;
		}

		/// <summary>
		/// Opens an inner file with an explicit buffer size; the caller disposes the stream.
		/// </summary>
		internal GBFSStream OpenFileStream(string file, int bufferSize)
		{
			return new GBFSStream(Native, file, bufferSize);
		}

		[Unobfuscated]
		internal virtual GBFSStream GetFileStream(string filename)
		{
			return new GBFSStream(Native, filename);
		}

		/// <summary>
		/// A country value of 0 with exactly one country in the manifest returns that country's
		/// table. Otherwise the country must be present, or KeyNotFoundException is thrown.
		/// </summary>
		[Unobfuscated]
		internal SpeedLimitTable GetSpeedLimitTable(Country country)
		{
			if (((int)country == 0) && (countrySettings.Count == 1))
			{
				foreach (var settings in countrySettings.Values)
				{
					return settings.SpeedLimits;
				}
			}
			return countrySettings[country].SpeedLimits;
		}

		/// <summary>
		/// Return the regions that the given country has.
		/// </summary>
		/// <param name="country">The country to get the regions of.</param>
		/// <returns>The regions of the country, or an empty list.</returns>
		public List<string> GetCountryRegions(Country country)
		{
			// Loads the table for every country on the first call, under regionsLock; the lookup
			// afterwards runs outside the lock. A country without an entry gets a new empty list
			// on each call.
			lock (regionsLock)
			{
				if (countryRegions == null)
				{
					LoadCountryRegions();
				}
			}
		    List<string> retVal;
			if (!countryRegions.TryGetValue(country, out retVal))
			{
                retVal = new List<string>();
			}
			return retVal;
		}

		/// <summary>
		/// Maps each manifest country to the entry names of its datasets; a country without the
		/// autocomplete files has no datasets and gets an empty list. As a side effect, this
		/// creates and caches the trie index of each supported country.
		/// </summary>
		private void LoadCountryRegions()
		{
			countryRegions = new Dictionary<Country, List<string>>();
			foreach (var country in countrySettings.Keys)
			{
				var list = new List<string>();
				var datasets = GetCountryDatasets(country);
				foreach (var dataset in datasets)
				{
					list.AddRange(dataset.ListEntryNames());
				}
				countryRegions.Add(country, list);
			}
		}

		/// <summary>
		/// Throws DataProblemException for a country missing from the manifest. Otherwise it builds
		/// the profile once per country, under a lock on the cache, and returns the same object
		/// afterwards.
		/// </summary>
		[Unobfuscated]
		internal override NormalizationProfile GetNormalizationProfile(Country country)
		{
			if (!countrySettings.ContainsKey(country))
			{
				throw new DataProblemException("The repository does not have data for " + country.ToString());
			}
			lock (normalizationProfiles)
			{
				NormalizationProfile profile;
				if (!normalizationProfiles.TryGetValue(country, out profile))
				{
					profile = new NormalizationProfile(country, this);
					normalizationProfiles[country] = profile;
				}
				return profile;
			}
		}

		/// <summary>
		/// Reads the file on the first request for a country and returns the cached dictionary
		/// afterwards.
		/// </summary>
		internal Dictionary<string, string> GetStateMap(Country country)
		{
			if (!stateMaps.ContainsKey(country))
			{
				stateMaps[country] = ReadStateMap(country);
			}
			return stateMaps[country];
		}

		/// <summary>
		/// Tries a country file named from the raw country name, "_statemapper", the repository
		/// version and ".gbd", and falls back to statemapper.gbd. Each trimmed line is split on ':'
		/// and maps its second field to its first, so the line "CA:California" stores California
		/// -&gt; CA. A later line with the same second field overwrites the earlier one.
		/// </summary>
		private Dictionary<string, string> ReadStateMap(Country country)
		{
			var dictionary = new Dictionary<string, string>();
			using (
				var gbfsstream = OpenStreamWithFallback(fileName,
				                                        CountryToString.GetRawName(country) + "_statemapper" +
				                                        version + ".gbd", "statemapper.gbd"))
			{
				var streamReader = new StreamReader(gbfsstream);
				while (!streamReader.EndOfStream)
				{
					var array = streamReader.ReadLine().Trim().Split(new[]
					                                                 {
					                                                 	':'
					                                                 });
					dictionary[array[1]] = array[0];
				}
				streamReader.Close();
			}
			return dictionary;
		}

		/// <summary>
		/// Only FileNotFoundException triggers the fallback; other errors propagate, as does a
		/// missing fallback file.
		/// </summary>
		private GBFSStream OpenStreamWithFallback(string path, string file,
		                                          string fallbackFile)
		{
			try
			{
				return new GBFSStream(path, file);
			}
			catch (FileNotFoundException)
			{
				return new GBFSStream(path, fallbackFile);
			}
		}

		/// <summary>
		/// Passes Country.Unknown; the overload handles a zero country value specially.
		/// </summary>
		public RoutingProfile GetRoutingProfile()
		{
			return GetRoutingProfile(Country.Unknown);
		}

		/// <summary>
		/// Null when the repository has no countries. A country value of 0 with exactly one country
		/// returns that country's profile; otherwise the country must exist, or
		/// KeyNotFoundException is thrown.
		/// </summary>
		public RoutingProfile GetRoutingProfile(Country country)
		{
			if (countrySettings.Count == 0)
			{
				return null;
			}
			if (((int)country == 0) && (countrySettings.Count == 1))
			{
				foreach (var settings in countrySettings.Values)
				{
					return settings.Profile;
				}
			}
			return countrySettings[country].Profile;
		}

		/// <summary>
		/// Receives the file position reached so far and the total file length.
		/// </summary>
		public delegate void ValidateProgressDelegate(long bytesRead, long bytesTotal);

		/// <summary>
		/// Runs the embedded checksum algorithm
		/// </summary>
		/// <param name="progress">if not null return progress in bytes</param>
		/// <returns>did it validate (true) or produce a different checksum (false)</returns>
		public bool Validate(ValidateProgressDelegate progress)
		{
		    using (var reader = new BinaryReader(File.OpenRead(fileName)))
		    using (var md5 = MD5.Create())
		    {
		        // read the GBFS header
		        var header = reader.ReadBytes(24);
                if (header.Length < 24)
                {
                    return false;
                }

                md5.TransformBlock(header, 0, header.Length, header, 0);

		        var entryCount = BitConverter.ToInt32(header, 20);

                // read the directory
		        var dir = reader.ReadBytes(entryCount*80);
                if (dir.Length < entryCount * 80)
                {
                    return false;
                }

                md5.TransformBlock(dir, 0, dir.Length, dir, 0);

                var entries = new EntryIndex(dir);

                long lastOffset = -1;

		        for (int i = 0; i < entryCount; i++)
		        {
		            var offset = entries.GetEntryOffset(i);
		            var size = entries.GetEntryLength(i);

		            // Zero-length entries add nothing and leave lastOffset unchanged, so they do
		            // not affect the duplicate check below.
		            if (size == 0)
		            {
		                continue; // skip empty files
		            }

		            // Only consecutive non-empty entries that share an offset are hashed once.
		            // Entries at offsets 1000, 1000 and 2000 hash the data at 1000 and 2000 once
		            // each, while an entry that repeats an earlier, non-adjacent offset is hashed
		            // again.
		            if (offset == lastOffset)
		            {
		                lastOffset = offset; // same data as the previous entry
		                continue;
		            }

		            reader.BaseStream.Seek(offset, SeekOrigin.Begin);

		            // A 1 MiB buffer is allocated per entry, and larger entries are read in pieces
		            // of at most that size: a 2.5 MiB entry is read as 1 MiB, 1 MiB and 0.5 MiB.
		            var data = new byte[1048576];

		            long bytesRead = 0;
                    while (bytesRead < size)
                    {
                        var bytesToRead = (int)Math.Min(data.Length, size - bytesRead);
                        var bytesReadNow = reader.Read(data, 0, bytesToRead);

                        if(bytesReadNow < bytesToRead)
                        {
                            // file is truncated
                            return false;
                        }

                        md5.TransformBlock(data, 0, bytesReadNow, data, 0);

                        bytesRead += bytesReadNow;

                        if (progress != null)
                        {
                            // Progress reports the absolute file position reached, not a running
                            // total of hashed bytes, against the file length.
                            progress(offset + bytesRead, reader.BaseStream.Length);
                        }
                    }

                    lastOffset = offset;
		        }

		        // Completes the hash so md5.Hash can be read; the final block is empty because all
		        // data has already been fed in.
		        md5.TransformFinalBlock(new byte[0], 0, 0);

				// read the expected checksum at the end of the file
                reader.BaseStream.Seek(-16, SeekOrigin.End);
                var actualChecksum = reader.ReadBytes(16);

                if (actualChecksum.Length < 16)
                {
                    return false;
                }

                if (progress != null)
                {
                    progress(reader.BaseStream.Length, reader.BaseStream.Length); // report 100%
                }

		        // Compares byte by byte, and the first mismatch returns false.
		        for (int i = 0; i < actualChecksum.Length; i++)
		        {
		            if (md5.Hash[i] != actualChecksum[i])
		            {
		                return false;
		            }
		        }

                return true;
		    }
		}
	}
}
