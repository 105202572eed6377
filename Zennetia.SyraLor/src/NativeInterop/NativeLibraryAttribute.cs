using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Exceptions;


namespace NativeInterop
{
	/// <summary>
	/// Attribute for delegate fields that wrap C api functions. Handles
	/// platform native (Win/Dll) loading and binds the marked fields
	/// to the native functions.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
	internal class NativeLibraryAttribute : Attribute
	{
		[DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
		static extern IntPtr LoadLibrary(string dllname);
        public string Basename { get { return m_Basename; } }

		public string EntryPoint;
		public bool ExactSpelling;
		public bool SetLastError;
		public bool ThrowOnUnmappableChar;
		public bool BestFitMapping = true;
		public CallingConvention CallingConvention = CallingConvention.Winapi;
		public CharSet CharSet = CharSet.Ansi;
		public bool PreserveSig = true;
        
		public NativeLibraryAttribute(string basename) {
			m_Basename = basename;
		}
		string m_Basename = null;
        
        static string ArchSuffix
        {
            get {
                // Pointer size picks the build: 4 bytes means no suffix, 8 means "64"; any other
                // size throws.
                var s = Marshal.SizeOf(typeof(IntPtr));

                if (s == 4)
                {
                    return "";
                }
                else if (s == 8)
                {
                    return "64";
                }
                throw new UnsupportedPlatformException(string.Format("Unsupported platform: IntPtr is {0} bytes long.", s));
            }
        }
        
        public string Value
        {
            get {
                // Unlike GetArchFileName, this keeps the original extension, so the DllImport name
                // matches the base name plus arch suffix.
                return Path.GetFileNameWithoutExtension(m_Basename) + ArchSuffix + Path.GetExtension(m_Basename);
            }
        }
        
        #region --- Nonpublic methods

		/// <summary>
		/// Loads a library if it's not already
		/// been loaded.
		/// </summary>
		static internal bool TryLoadLibrary(string library)
		{
			string basename = Path.GetFileNameWithoutExtension(library);

			// See if it's loaded already
			if (LoadedLibraries.Contains(basename)) return true;

			// Otherwise we need to verify that it's there and load it
			if (TryFindLibrary(library)) {
				// Remember the DLL name, minus the path
				LoadedLibraries.Add(basename);
				return true;
			}

			return false;
		}
		/// <summary>
		/// Not synchronized; it is only guarded when reached through BindNativeMethods under
		/// padlock.
		/// </summary>
		static ArrayList LoadedLibraries = new ArrayList();
        
        static internal bool TryFindLibrary(string library)
		{
            string filename = GetArchFileName(library);
            string [] checkPaths = {GetAssemblyDirectory(),
                                    GetCodeBaseDirectory(),
                                    GetRegistryBinDirectory()};

            foreach (var checkPath in checkPaths)
            {
                if (checkPath != null)
                {
                    var path = Path.Combine(checkPath, filename);
                    if (CanLoadLibrary(path))
                    {
                        GbInit.nativePath = path;
                        return true;
                    }
                }
            }

            // On failure the bare arch file name is still recorded, so a later load falls back to
            // the normal DLL search path.
            GbInit.nativePath = filename;
            return false;
		}

        static internal string GetArchFileName(string library)
        {
            // Example: "syralor.dll" on a 64-bit process gives "syralor64.dll"; on 32-bit it stays
            // "syralor.dll". Any extension is replaced with "dll".
            return Path.ChangeExtension(Path.GetFileNameWithoutExtension(library) + ArchSuffix, "dll");
        }

        static internal string GetAssemblyDirectory()
        {
            var location = Assembly.GetExecutingAssembly().Location;
            if (!string.IsNullOrEmpty(location))
            {
                return Path.GetDirectoryName(location);
            }
            return null;
        }

        static internal string GetCodeBaseDirectory()
        {
            try
            {
                // CodeBase can be missing or not a valid URI, so any failure just drops this
                // folder from the search.
                return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            }
            catch (Exception)
            {
                return null;
            }
        }

        static internal string GetRegistryBinDirectory()
        {
            // The per-user setting takes precedence; the machine-wide key is read only when the
            // user key gives no BinDir.
            return GetBinDirFromRegistryKey(Microsoft.Win32.Registry.CurrentUser) ??
                   GetBinDirFromRegistryKey(Microsoft.Win32.Registry.LocalMachine);
        }

        static internal string GetBinDirFromRegistryKey(Microsoft.Win32.RegistryKey key)
        {
            string binDir = null;

            try
            {
                using (var subkey = key.OpenSubKey(@"SOFTWARE\Zennetia\SyraLor")) {
                    if (subkey != null) {
                        binDir = (string)subkey.GetValue("BinDir");
                        if (binDir != null)
                        {
                            // A relative BinDir is resolved against the current directory at the
                            // moment of the call.
                            binDir = Path.GetFullPath(binDir);
                        }
                    }
                }
            }
            catch (System.Security.SecurityException ex)
            {
                Log.LogException(ex, "Can't access registry while importing native library.");
            }

            return binDir;
        }

        static internal bool CanLoadLibrary(string path)
        {
            // Existence is checked first so LoadLibrary is only tried on a real file. A successful
            // load keeps the module in the process, which lets the generated stubs bind to it by
            // name.
            return File.Exists(path) && LoadLibrary(path) != IntPtr.Zero;
        }
        
        /// <summary>
		/// Use reflection to iterate over the type's fields and
		/// for each NativeLibrary attribute attach a DllImport attribute dynamically.
		/// This code creates an unbound assembly through late bound code.
		/// </summary>
		/// <param name="dllClass"></param>
        static public void BindNativeMethods(Type dllClass)
		{
            // Each call defines a new dynamic assembly with the same names; the lock keeps
            // concurrent binds from interleaving.
            lock (padlock) {
				AssemblyName name = new AssemblyName();
				name.Name = "DynamicDllImportAssembly";
				AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Run);
				ModuleBuilder module = builder.DefineDynamicModule("DynamicDllImportModule");

				TypeBuilder type = module.DefineType("DynamicDllImportType", TypeAttributes.NotPublic);

				Hashtable FieldDelegates = new Hashtable();

				CreateProxyMethods(type, dllClass, FieldDelegates);

				// Creates a type and completes creation of all methods on the type
				// So no more methods can be added after this.
				Type DllImports = type.CreateType();
				foreach (DictionaryEntry de in FieldDelegates) {
					FieldInfo Field = (FieldInfo) de.Key;

					// Each marked static field gets a delegate to its generated stub, so calling
					// the field calls the native function.
					Field.SetValue(null, Delegate.CreateDelegate(Field.FieldType, DllImports, (string) de.Value));
				}
            }
		}
        static object padlock = new object();

        static private void CreateProxyMethods(TypeBuilder type, Type declType, Hashtable FieldDelegates)
		{
			Type DllImportAttrib = typeof (System.Runtime.InteropServices.DllImportAttribute);
			ConstructorInfo Constructor = DllImportAttrib.GetConstructor(new Type[] {typeof (string)});

			FieldInfo[] Fields = new FieldInfo[] {
				DllImportAttrib.GetField("EntryPoint"),
				DllImportAttrib.GetField("ExactSpelling"),
				DllImportAttrib.GetField("PreserveSig"),
				DllImportAttrib.GetField("SetLastError"),
				DllImportAttrib.GetField("CallingConvention"),
				DllImportAttrib.GetField("CharSet"),
				DllImportAttrib.GetField("BestFitMapping"),
				DllImportAttrib.GetField("ThrowOnUnmappableChar"),
			};

			foreach (FieldInfo Field in declType.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic)) {
				// The declaring type's full name is put in the method name so fields with the same
				// name in different classes do not collide within one dynamic type.
				string ProxyMethodName = string.Format("{0}_{1}", Field.DeclaringType.FullName.Replace(".", "_"), Field.Name);

				foreach (System.Attribute Attrib in Field.GetCustomAttributes(typeof (NativeLibraryAttribute), false)) {
					NativeLibraryAttribute Dll = (NativeLibraryAttribute) Attrib;
					if (typeof (Delegate).IsAssignableFrom(Field.FieldType)) {

						// See if the dll can be loaded and if not set a delayed error
						if (PlatformInfo.LazyLoadLibrary && !TryLoadLibrary(Dll.Basename)) {
							Settings.LoadError = new DllNotFoundException(string.Format("{0} dll was not found.", Dll.Basename));
						}

						// Get the delegate method signature so we can clone it
						MethodInfo delMethod = Field.FieldType.GetMethod("Invoke");
						ParameterInfo[] method_params = delMethod.GetParameters();
						Type[] param_types = new Type[method_params.Length];
						for (int i = 0; i < method_params.Length; i++) param_types[i] = method_params[i].ParameterType;

						// Set up a method that can call the dll and forward the args.
						object[] Values = new object[] {
							Dll.EntryPoint != null ? Dll.EntryPoint : Field.Name,	//EntryPoint
							Dll.ExactSpelling,	//ExactSpelling
							Dll.PreserveSig,	//PreserveSig
							Dll.SetLastError,	//SetLastError
							Dll.CallingConvention,	//CallingConvention
							Dll.CharSet,	//CharSet
							Dll.BestFitMapping,	//BestFitMapping
							Dll.ThrowOnUnmappableChar,};	//ThrowOnUnmappableChar

						// Use the DllImport attribute to import the remote method
						CustomAttributeBuilder dllAttrib = new CustomAttributeBuilder(
							Constructor, new object[] {Dll.Value}, Fields, Values);

						MethodBuilder Method = type.DefineMethod(ProxyMethodName,
							MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.ReuseSlot | MethodAttributes.HideBySig,
							delMethod.ReturnType, param_types);

						Method.SetCustomAttribute(dllAttrib);
						// An empty body is required; with DllImport set, the runtime supplies the
						// platform-invoke call.
						Method.CreateMethodBody(new byte[] { },0);
						// A field can only be added once; the attribute does not allow multiples,
						// so each field appears at most once.
						FieldDelegates.Add(Field, ProxyMethodName);
					}
				}
			}
		}
        #endregion
	}
}
