/*
 * Base class for speech announcers. The constructor loads the culture's lang.xml messages into a
 * TtsAnnouncementSet. It throws InvalidOperationException when that set reports that speech is
 * disabled.
 */
namespace Zennetia.SyraLor.Navigation.Announcements
{
    using System;
    using NativeInterop;
    using Zennetia.SyraLor.Internationalization;

    public abstract class TTSAnnouncer : Announcer
    {
        public TTSAnnouncer(string path, string cultureName, bool debugMode)
            : base(String.Concat("TTSAnnouncer (", cultureName, ") Thread"), debugMode) 
        {
            AnnouncementSet = new TtsAnnouncementSet() { Messages = new DirectoryMessagesBundle(path, "lang.xml", cultureName, debugMode) };
            if (!(AnnouncementSet as TtsAnnouncementSet).SpeechEnabled)
            {
                throw new InvalidOperationException("TTS is not supported for this culture");
            }
        }
    }
}
