namespace Zennetia.SyraLor.Navigation.Announcements
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text.RegularExpressions;
    using NativeInterop;
    using Zennetia.SyraLor.Internationalization;
    using Zennetia.SyraLor.Internal;

    /// <summary>
    /// Properties such as InstructionString are looked up by name from lang.xml templates, so their
    /// names must not change.
    /// </summary>
    [Unobfuscated]
    internal class XmlInstruction : Instruction
    {
        private LazyStringFactory _getAnnouncement;

        public XmlInstruction(LazyStringFactory ga)
        {
            _getAnnouncement = ga;
        }

        public XmlInstruction(XmlInstruction clone)
            : base(clone)
        {
            _getAnnouncement = clone._getAnnouncement;
        }

        public override Instruction Clone()
        {
            return new XmlInstruction(this);
        }

        [Unobfuscated]
        internal override LazyString InstructionString
        {
            get
            {
                var phrase = String.Empty;

                // If a distance is announceable, the phrase wraps a copy of this instruction that
                // has no distance. The copy's own phrase then gives the manoeuvre without
                // repeating the distance.
                if (dist.HasValue && AnnouncerBase.IsDistanceAnnounceable(dist.Value, units))
                {
                    switch (type)
                    {
                        // For these kinds the distance is not spoken, and the instruction
                        // falls through to the qualifier checks.
                        case InstructionKind.Continue:
                        case InstructionKind.Destination:
                        case InstructionKind.DestinationSide:
                            break;
                        default:
                            {
                                // The clone must be stored in FirstChild before its distance is
                                // cleared, because the template reads the child through this
                                // instance.
                                var inst = (Instruction)Clone();
                                FirstChild = inst;
                                inst.dist = null;
                                return _getAnnouncement("gb_instruction_dist", this);
                            }
                    }
                }

                // Distance takes priority over the qualifier. The clone with the qualifier cleared
                // will itself pass through the qualifier checks and reach the plain phrase.
                if (qualifier != null && qualifier == DirectionQualifier.EndOfStreet)
                {
                    var inst = (Instruction)Clone();
                    FirstChild = inst;
                    inst.qualifier = null;
                    return _getAnnouncement("gb_end_street_instruction", this);
                }

                if (qualifier != null && qualifier == DirectionQualifier.TrafficLights)
                {
                    var inst = (Instruction)Clone();
                    FirstChild = inst;
                    inst.qualifier = null;
                    return _getAnnouncement("gb_traffic_light_instruction", this);
                }

                // This is reached only when there is no announceable distance and no handled
                // qualifier.
                phrase = GetPhrase(type);

                return _getAnnouncement(phrase, this);
            }
        }
    }

    public class XmlWaveAnnouncer : WaveAnnouncer
    {
        private MessagesBundle mb;

        public XmlWaveAnnouncer()
            : this(Settings.GetLangsPath(), CultureInfo.CurrentCulture) { }

        public XmlWaveAnnouncer(string path)
            : this(path, CultureInfo.CurrentCulture) { }

        public XmlWaveAnnouncer(string path, CultureInfo culture)
            : this(path, culture, false) { }

        /// <param name="path">Path to 'OS_VX.X' folder.</param>
        /// <param name="cultureName">ISO 639-1 locale name, i.e., "en-US".</param>
        /// <param name="debugMode">If true, special {{markup}} is left as-is.</param>
        public XmlWaveAnnouncer(string path, string cultureName, bool debugMode) :
            base(path, String.Concat("WaveAnnouncer (", cultureName, ") Thread"), debugMode)
        {
            this.mb = new DirectoryMessagesBundle(path, "lang.xml", cultureName, debugMode);
            // Wave files are looked up in the directory that the bundle picked for the culture,
            // not in the root path that was passed in.
            basePath = ((DirectoryMessagesBundle)this.mb).Directory;
            AnnouncementSet = new BundleAnnouncementSet() { Messages = this.mb };
        }

        public XmlWaveAnnouncer(string path, CultureInfo culture, bool debugMode)
            : this(path, culture.Name, debugMode) { }

        /// <summary>
        /// This overload leaves AnnouncementSet unset, so Bell and Click depend on a set being
        /// assigned elsewhere.
        /// </summary>
        internal XmlWaveAnnouncer(string path, MessagesBundle messages) : base(path, "WaveAnnouncer Thread", false)
        {
            this.mb = messages;
        }

        public static Dictionary<string, string> GetAvailableCultures()
        {
            return GetAvailableCultures(Settings.GetLangsPath());
        }

        public static Dictionary<string, string> GetAvailableCultures(string path)
        {
            return DirectoryMessagesBundle.GetAvailableCultures(path, "lang.xml");
        }

        public static string @GetDefaultCulture()
        {
            return GetDefaultCulture(Settings.GetLangsPath());
        }

        public static string GetDefaultCulture(string path)
        {
            return DirectoryMessagesBundle.GetDefaultCulture(path, "lang.xml");
        }

        /// <summary>
        /// Plays the bell sound.
        /// </summary>
        public override void Bell()
        {
            // If an announcement is already queued, the cue is dropped rather than queued behind
            // it.
            if (IsAnnouncementScheduled)
            {
                return;
            }

            LazyString bell = AnnouncementSet.GetPrefixText();

            Play(new PlayItem() { Text = bell });
        }

        /// <summary>
        /// Plays the click sound.
        /// </summary>
        public override void Click()
        {
            if (IsAnnouncementScheduled)
            {
                return;
            }

            LazyString click = AnnouncementSet.GetSuffixText();

            Play(new PlayItem() { Text = click });
        }

        internal override Instruction CreateInstruction()
        {
            return new XmlInstruction(new LazyStringFactory(GetAnnouncement));
        }

        /// <summary>
        /// Template placeholders are filled from obj, which is usually the instruction itself.
        /// </summary>
        private LazyString GetAnnouncement(string type, object obj)
        {
            return mb.GetLazyString("Announcements", type, obj);
        }

        /// <summary>
        /// Returns a PlayItem with a speakable string of the filenames.
        /// Separate filenames with space.
        /// </summary>
        /// <param name="type">The type attribute in the minimum xml.</param>
        /// <param name="phrase">The phrase attribute in the minimum xml.</param>
        /// <param name="obj">The object property to plug in.</param>
        /// <returns>PlayItem for the files.</returns>
        public PlayItem CreatePlayItem(string type, string phrase, object obj)
        {
            return CreatePlayItem(mb.GetString(type, phrase, obj));
        }

        internal List<string> ListAnnouncementFiles()
        {
            return mb.ListAllFiles();
        }
    }

    public abstract class WaveAnnouncer : Announcer
    {
        internal abstract Instruction CreateInstruction();

        internal ISoundPlayer SoundPlayer = GetSoundPlayer();

        protected string basePath;

        /// <summary> Splits a phrase into words, each of which is a filename.
        /// THIS MEANS FILENAMES CAN NEVER HAVE SPACES IN! </summary>
        private System.Text.RegularExpressions.Regex nonWhiteSpaces = new System.Text.RegularExpressions.Regex(@"\S+");

        protected WaveAnnouncer(string path, string threadName, bool printFiles)
            : base(threadName, printFiles)
        {
            basePath = path;
        }

        public override ushort Volume
        {
            get { return SoundPlayer.Volume; }
            set { SoundPlayer.Volume = value; }
        }

        protected override void PlaySyncImpl(PlayItem item)
        {
            // An empty PlayPath means the announcer's own basePath is used.
            var filePath = (item.PlayPath == String.Empty) ? basePath : item.PlayPath;

            foreach (var phrase in item.Text)
            {
                foreach (Match m in nonWhiteSpaces.Matches(phrase))
                {
                    // The name is lower-cased with the invariant culture, so "Turn" becomes
                    // turn.wav whatever the current culture is, which matters on case-sensitive
                    // Linux file systems.
                    var file = m.Value.ToLower(CultureInfo.InvariantCulture);

                    var path = Path.Combine(filePath, file + ".wav");

                    // These events wrap each file, so listeners see one begin/end pair per word.
                    RaiseBeginSound(item, file);
                    SoundPlayer.PlaySync(path);
                    RaiseEndSound(item, file);
                }
            }
        }

        /// <summary>
        /// Creates a PlayItem with the given files.
        /// </summary>
        public PlayItem CreatePlayItem(string files)
        {
            var item = new PlayItem() { Text = new LazyString(files) };

            return item;
        }

        /// <summary>
        /// Create a PlayItem with the given files in the specified path.
        /// </summary>
        public PlayItem CreatePlayItem(string path, string files)
        {
            var item = new PlayItem() { Text = new LazyString(files), PlayPath = path };

            return item;
        }

        [Obsolete("Use CreatePlayItem() instead.")]
        public void Play(PlayItem playItem, string fname)
        {
            // The lock together with the Scheduled check stops the text from changing while the
            // item is queued. It only prevents this if the queue locks the same object.
            lock (playItem)
            {
                if (playItem.Scheduled)
                {
                    throw new Exceptions.TemporarilyUnableToComplyException("PlayItem objects may not be modified while they are queued.");
                }

                playItem.Text += fname;
            }
        }

        // Picks the sound player for the current platform
        private static ISoundPlayer GetSoundPlayer()
        {
            // Under Mono, playback goes through the Linux helper assembly, because winmm only
            // exists on Windows.
            if (PlatformInfo.IsMono)
            {
                return new ReflectedSoundPlayer();
            }
            else
            {
                return new WinmmSoundPlayer();
            }
        }
    }
}

namespace NativeInterop
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using Zennetia.SyraLor.Navigation;

#region Sound Players
    internal class ReflectedSoundPlayer : ISoundPlayer
    {
        static Assembly assembly;
        static ConstructorInfo constructor;
        static PropertyInfo volumeProperty;
        static MethodInfo playSyncMethod;

        object instance; // A SoundPlayer in the Linux helper assembly

        /// <summary>
        /// If the helper DLL or type is missing, the type initializer fails, and every later
        /// construction throws TypeInitializationException.
        /// </summary>
        static ReflectedSoundPlayer()
        {
            // LoadFile resolves this relative name against the process, not against this
            // assembly's folder.
            assembly = Assembly.LoadFile("syralor.linux.net.dll");
            Type type = assembly.GetType("Zennetia.SyraLor.Linux.SoundPlayer");
            constructor = type.GetConstructor(Type.EmptyTypes);
            volumeProperty = type.GetProperty("Volume");
            playSyncMethod = type.GetMethod("PlaySync");
        }

        public ReflectedSoundPlayer()
        {
            instance = constructor.Invoke(new object[] { });
        }

        public ushort Volume
        {
            get { return (ushort)volumeProperty.GetValue(instance, null); }
            set { volumeProperty.SetValue(instance, value, null); }
        }

        public void PlaySync(string filename)
        {
            playSyncMethod.Invoke(instance, new object[] { filename });
        }
    }       

    /// <summary>
    /// Provides some wrapper methods around winmm.dll.
    /// </summary>
    internal class WinmmSoundPlayer : ISoundPlayer
    {

        [Flags]
        private enum SoundPlayFlags
        {
            None = 0x0000,
            Async = 0x0001,          /* play asynchronously */
            NoDefault = 0x0002,      /* silence (!default) if sound not found */
            Memory = 0x0004,         /* pszSound points to a memory file */
            Loop = 0x0008,           /* loop the sound until next sndPlaySound */
            NoStop = 0x0010,         /* don't stop any currently playing sound */
            NoWait = 0x00002000,     /* don't wait if the driver is busy */
            Alias = 0x00010000,      /* name is a registry alias */
            AliasId = 0x00110000,    /* alias is a predefined ID */
            FileName = 0x00020000,   /* name is file name */
            Resource = 0x00040004    /* name is resource name or atom */
        }

        [DllImport("winmm.DLL", EntryPoint = "waveOutGetVolume", SetLastError = true)]
        public static extern int WaveOutGetVolume(IntPtr h, out uint val);

        [DllImport("winmm.DLL", EntryPoint = "waveOutSetVolume", SetLastError = true)]
        public static extern int WaveOutSetVolume(IntPtr h, uint val);

        [DllImport("winmm.DLL", EntryPoint = "PlaySound", SetLastError = true)]
        private static extern int PlaySound(string pszSound, IntPtr hmod, SoundPlayFlags fdwSound);

        public WinmmSoundPlayer()
        {
        }

        /// <summary>
        /// Set/Get the output volume. The value applies to both the left and the right channel.
        /// </summary>
        public ushort Volume
        {
            get
            {
                uint vol;
                WaveOutGetVolume(IntPtr.Zero, out vol);

                // The low word is the left channel and the high word is the right. The getter
                // returns their average: for example, 0x8000 and 0x4000 give 0x6000.
                uint lo = (uint)(vol & 0xFFFF);
                uint ro = (uint)((vol >> 16) & 0xFFFF);
                return (ushort)((lo + ro) / 2);
            }
            set
            {
                uint lo = (uint)value;
                // The same 16-bit value is written to both halves, so 0x1234 becomes 0x12341234.
                uint ro = (uint)((uint)value << 16);
                uint both = lo | ro;
                // IntPtr.Zero sets the volume for the default wave device. The return code is
                // ignored.
                WaveOutSetVolume(IntPtr.Zero, both);
            }
        }

        /// <summary>
        /// Plays a wave announcement. PlaySync is synchronous and can usually block for quite some time.
        /// </summary>
        /// <param name="filename"></param>
        public virtual void PlaySync(string filename)
        {
            // The FileName flag without Async blocks until the sound finishes. A missing file is
            // not reported, because the result is ignored.
            PlaySound(filename, IntPtr.Zero, SoundPlayFlags.FileName);
        }
    }
#endregion

}
