/*
 * Wraps native routines for queries, string helpers, polygon clipping, image reduction, coordinate
 * projection, masks and mappers, all in one fixed pattern. Each wrapper first rethrows
 * Settings.LoadError if it is set, so no native routine is reached after a failed library load. It
 * then calls the matching lower-case native routine, which reports its status through an error
 * code and an error-text pointer. Both are handed to ErrorHandler.ThrowForError before any result
 * is returned. Managed strings go over as pinned NUL-terminated UTF-8 buffers that exist only for
 * the call. An AccessViolationException raised during the call is replaced by a new one that
 * carries only the message.
 */
namespace NativeInterop
{
	using System;
	using System.Runtime.ExceptionServices;
	using System.Security;
	using System.Text;

	internal partial class NativeMethods2
	{
		/// <summary>
		/// HandleProcessCorruptedStateExceptions lets the catch below see an
		/// AccessViolationException on .NET Framework, where such corrupted-state exceptions
		/// otherwise skip managed catch blocks; every wrapper in this class carries it.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static void SyraLorQueryRampEnds(out IntPtr handle, out IntPtr results, ref Zennetia.SyraLor.Rectangle bounds)
		{
			// The stored load failure is thrown before the try is entered, so it reaches the
			// caller as the same instance on every call and is never rewrapped.
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
				Zennetia.SyraLor.Internal.GBError error;
				IntPtr errorText;
				// bounds goes in by reference, and handle and results come back as out values
				// written by the native routine before the status is checked.
				syraLorQueryRampEnds(out handle, out results, ref bounds, out error, out errorText);
				ErrorHandler.ThrowForError(error, errorText);
			} catch (System.AccessViolationException ex) {
				// Only the message carries over: the new exception starts its stack trace here and
				// has no inner exception, so the native fault's original trace is not kept.
				throw new System.AccessViolationException(ex.Message);
			} finally {
			}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void SyraLorQueryConstraintsAtPoint(out IntPtr handle, out IntPtr results, Zennetia.SyraLor.LatLon location)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null) {
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
				Zennetia.SyraLor.Internal.GBError error;
				IntPtr errorText;
				// Unlike the rectangle-based queries, the location goes in without ref and no
				// cancel handle is passed.
				syraLorQueryConstraintsAtPoint(out handle, out results, location, out error, out errorText);
				ErrorHandler.ThrowForError(error, errorText);
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}finally{}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void SyraLorQueryLabels(out IntPtr handle, out IntPtr results, string name, double tolerance, ref Zennetia.SyraLor.Rectangle bounds, IntPtr cancelHandle)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			// The unsafe and fixed blocks sit inside the try, so an access violation raised while
			// the buffer is pinned is still caught and rewrapped below.
			try {
			unsafe {
				// name becomes UTF-8 with a trailing NUL and is pinned: "ab" gives the three bytes
				// 61 62 00, and a null name gives the single byte 00 because string concatenation
				// treats null as empty. The pin lasts only until this block exits.
				fixed (byte* nameBytes = Encoding.UTF8.GetBytes(name + "\0")) {
					Zennetia.SyraLor.Internal.GBError error;
					IntPtr errorText;
					// The cancel handle is handed through as is, and this method never inspects or
					// owns it.
					syraLorQueryLabels(out handle, out results, nameBytes, tolerance, ref bounds, cancelHandle, out error, out errorText);
					ErrorHandler.ThrowForError(error, errorText);
				}
			}
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}finally{}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr SyraLorParseRegionalSpeedProfile(string jsonProfile)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
			// result starts as IntPtr.Zero and reaches the caller only if ThrowForError does not
			// throw, so a failed parse hands back no handle.
			var result = default(IntPtr);
			unsafe {
				// The JSON profile is passed as pinned NUL-terminated UTF-8 so non-ASCII text
				// survives the call.
				fixed (byte* jsonProfileBytes = Encoding.UTF8.GetBytes(jsonProfile + "\0")) {
					Zennetia.SyraLor.Internal.GBError error;
					IntPtr errorText;
					// The returned profile handle belongs to the caller and is released with
					// SyraLorFreeRegionalSpeedProfile.
					result = syraLorParseRegionalSpeedProfile(jsonProfileBytes, out error, out errorText);
					ErrorHandler.ThrowForError(error, errorText);
				}
			}
			// The return sits inside the try with no finally clause; the other wrappers' finally
			// blocks are empty, so this changes nothing.
			return result;
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void SyraLorFreeRegionalSpeedProfile(IntPtr handle)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
				Zennetia.SyraLor.Internal.GBError error;
				IntPtr errorText;
				// The handle goes by value, so the caller's IntPtr still holds the old value after
				// this call; clearing it is left to the caller.
				syraLorFreeRegionalSpeedProfile(handle, out error, out errorText);
				ErrorHandler.ThrowForError(error, errorText);
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}finally{}
		}
		/// <summary>
		/// SyraLorSoundEx, SixBitEncode, SyraLorHashString and SyraLorRegexMatch all build the same
		/// pinned NUL-terminated UTF-8 buffer as SyraLorQueryLabels.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static ushort SyraLorSoundEx(string text)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
			var result = (ushort)0;
			unsafe {
				fixed (byte* textBytes = Encoding.UTF8.GetBytes(text + "\0")) {
					Zennetia.SyraLor.Internal.GBError error;
					IntPtr errorText;
					// The 16-bit result comes straight from native code; a null or empty text
					// still sends a one-byte buffer holding only the NUL.
					result = syraLorSoundEx(textBytes, out error, out errorText);
					ErrorHandler.ThrowForError(error, errorText);
				}
			}
			return result;
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}finally{}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void SixBitEncode(string text, out ulong value)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
				unsafe {
					// value is assigned only through the native out parameter; if ThrowForError
					// throws, the caller gets the exception instead of a usable value.
					fixed (byte* textBytes = Encoding.UTF8.GetBytes(text + "\0")) {
						Zennetia.SyraLor.Internal.GBError error;
						IntPtr errorText;
						sixBitEncode(textBytes, out value, out error, out errorText);
						ErrorHandler.ThrowForError(error, errorText);
					}
				}
			} catch (System.AccessViolationException ex) {
				throw new System.AccessViolationException(ex.Message);
			} finally {
			}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void SixBitDecode(ulong value, IntPtr output)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
				Zennetia.SyraLor.Internal.GBError error;
				IntPtr errorText;
				// Nothing is allocated here: output is passed through as a raw pointer, so the
				// memory it points to, its size and its lifetime are all the caller's to provide.
				sixBitDecode(value, output, out error, out errorText);
				ErrorHandler.ThrowForError(error, errorText);
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}finally{}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static int NormalizedStrcmp(IntPtr first, IntPtr second)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
			var result = 0;
			Zennetia.SyraLor.Internal.GBError error;
			IntPtr errorText;
			// Both arguments are already native pointers, so unlike the string-taking wrappers no
			// encoding or pinning happens here, and the int result is returned as given.
			result = normalizedStrcmp(first, second, out error, out errorText);
			ErrorHandler.ThrowForError(error, errorText);
			return result;
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static uint SyraLorHashString(string text)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
			var result = 0u;
			unsafe {
				fixed (byte* textBytes = Encoding.UTF8.GetBytes(text + "\0")) {
					Zennetia.SyraLor.Internal.GBError error;
					IntPtr errorText;
					// The native routine sees only the UTF-8 bytes, so a text such as "é" reaches
					// it as two bytes plus the NUL rather than as UTF-16 code units.
					result = syraLorHashString(textBytes, out error, out errorText);
					ErrorHandler.ThrowForError(error, errorText);
				}
			}
			return result;
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static int SyraLorRegexMatch(string pattern, string text)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
			var result = 0;
			unsafe {
				// The nested fixed blocks keep both buffers pinned for the whole native call;
				// pattern "a.c" and text "abc" each become four bytes with the trailing NUL.
				fixed (byte* patternBytes = Encoding.UTF8.GetBytes(pattern + "\0")) {
					fixed (byte* textBytes = Encoding.UTF8.GetBytes(text + "\0")) {
						Zennetia.SyraLor.Internal.GBError error;
						IntPtr errorText;
						result = syraLorRegexMatch(patternBytes, textBytes, out error, out errorText);
						ErrorHandler.ThrowForError(error, errorText);
					}
				}
			}
			return result;
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr MarshalString(Zennetia.SyraLor.GBMarshalHelper.gb_string value)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
			var result = default(IntPtr);
			Zennetia.SyraLor.Internal.GBError error;
			IntPtr errorText;
			// The gb_string struct goes by value to gbToStringPointer, and the pointer it returns
			// is handed back unchanged once the error check passes.
			result = gbToStringPointer(value, out error, out errorText);
			ErrorHandler.ThrowForError(error, errorText);
			return result;
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}
		}
		/// <summary>
		/// Same shape as ClipPolygons, except that threadCount is passed through to the threaded
		/// native clipper gpcPolygonClipThread.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static void ExecutePolygonOperation(int threadCount, Zennetia.SyraLor.GpcWrapper.GpcOperation operation, ref Zennetia.SyraLor.GpcWrapper.gpc_polygon subject, ref Zennetia.SyraLor.GpcWrapper.gpc_polygon clip, ref Zennetia.SyraLor.GpcWrapper.gpc_polygon result)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
				Zennetia.SyraLor.Internal.GBError error;
				IntPtr errorText;
				// All three polygons go by ref, so the native routine can write to any of them;
				// result is the one the caller reads back.
				gpcPolygonClipThread(threadCount, operation, ref subject, ref clip, ref result, out error, out errorText);
				ErrorHandler.ThrowForError(error, errorText);
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}finally{}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void ClipPolygons(Zennetia.SyraLor.GpcWrapper.GpcOperation operation, ref Zennetia.SyraLor.GpcWrapper.gpc_polygon subject, ref Zennetia.SyraLor.GpcWrapper.gpc_polygon clip, ref Zennetia.SyraLor.GpcWrapper.gpc_polygon result)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
				Zennetia.SyraLor.Internal.GBError error;
				IntPtr errorText;
				// operation selects the clip operation; subject, clip and result are all passed by
				// ref, as in ExecutePolygonOperation.
				gpcPolygonClip(operation, ref subject, ref clip, ref result, out error, out errorText);
				ErrorHandler.ThrowForError(error, errorText);
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}finally{}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void FreePolygon(ref Zennetia.SyraLor.GpcWrapper.gpc_polygon polygon)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
				Zennetia.SyraLor.Internal.GBError error;
				IntPtr errorText;
				// The polygon goes by ref, so any change the native free makes to the struct's
				// fields is visible to the caller afterwards.
				gpcFreePolygon(ref polygon, out error, out errorText);
				ErrorHandler.ThrowForError(error, errorText);
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}finally{}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void CompressImage(int width, int height, IntPtr bits, IntPtr palette, int bitCount, ref Zennetia.SyraLor.ImageUtils.ImageCompressor.CompressorHandle compressor)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
				Zennetia.SyraLor.Internal.GBError error;
				IntPtr errorText;
				// compressor is passed by ref, so the native routine can fill in the handle
				// struct, whereas ReleaseCompressor takes it by value.
				gbTo8Bpp(width, height, bits, palette, bitCount, ref compressor, out error, out errorText);
				ErrorHandler.ThrowForError(error, errorText);
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}finally{}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void ReleaseCompressor(Zennetia.SyraLor.ImageUtils.ImageCompressor.CompressorHandle compressor)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
				Zennetia.SyraLor.Internal.GBError error;
				IntPtr errorText;
				// Passed by value, so the caller's CompressorHandle is left unchanged by the
				// release.
				gbDeleteBitmap8Bpp(compressor, out error, out errorText);
				ErrorHandler.ThrowForError(error, errorText);
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}finally{}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void LatLontoXY(out NativePoint point, uint lat, uint lon, bool clip, ref Zennetia.SyraLor.MapQuery query)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
				Zennetia.SyraLor.Internal.GBError error;
				IntPtr errorText;
				// point is written by the native routine, and query goes by ref, so its fields may
				// change during the call.
				latLontoXY(out point, lat, lon, clip, ref query, out error, out errorText);
				ErrorHandler.ThrowForError(error, errorText);
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}finally{}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void LatLonDegreesToXY(out NativePoint point, double lat, double lon, bool clip, ref Zennetia.SyraLor.MapQuery query)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
				Zennetia.SyraLor.Internal.GBError error;
				IntPtr errorText;
				// The coordinates are doubles here, whereas LatLontoXY takes uint values. Both
				// write through the same query by ref.
				latLonDegreesToXY(out point, lat, lon, clip, ref query, out error, out errorText);
				ErrorHandler.ThrowForError(error, errorText);
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}finally{}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static int GBMaskTry(IntPtr mask, int x, int y, int width, int height, int buffer, double angle)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
			var result = 0;
			Zennetia.SyraLor.Internal.GBError error;
			IntPtr errorText;
			// The integer result comes straight from native code.
			result = gbMaskTry(mask, x, y, width, height, buffer, angle, out error, out errorText);
			ErrorHandler.ThrowForError(error, errorText);
			return result;
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void GBMaskPlace(IntPtr mask, int x, int y, int width, int height, int buffer, double angle)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
				Zennetia.SyraLor.Internal.GBError error;
				IntPtr errorText;
				// Unlike GBMaskTry, this call discards any native result and only reports
				// errors.
				gbMaskPlace(mask, x, y, width, height, buffer, angle, out error, out errorText);
				ErrorHandler.ThrowForError(error, errorText);
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}finally{}
		}
		/// <summary>
		/// width and height go to the native routine unchecked; zero or negative sizes are not
		/// rejected on the managed side.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr GBCreateMask(int width, int height)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
			var result = default(IntPtr);
			Zennetia.SyraLor.Internal.GBError error;
			IntPtr errorText;
			// The mask handle returned here is released with GBDestroyMask.
			result = gbCreateMask(width, height, out error, out errorText);
			ErrorHandler.ThrowForError(error, errorText);
			return result;
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void GBDestroyMask(IntPtr mask)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
				Zennetia.SyraLor.Internal.GBError error;
				IntPtr errorText;
				// The mask handle goes by value, so the caller's IntPtr keeps its old value after
				// the mask is destroyed.
				gbDestroyMask(mask, out error, out errorText);
				ErrorHandler.ThrowForError(error, errorText);
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}finally{}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void GBResetMask(IntPtr mask)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
				Zennetia.SyraLor.Internal.GBError error;
				IntPtr errorText;
				// This only resets the mask. The mask handle is not freed here; GBDestroyMask does
				// that.
				gbResetMask(mask, out error, out errorText);
				ErrorHandler.ThrowForError(error, errorText);
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}finally{}
		}
		/// <summary>
		/// The input mapper handle is only passed through; this method neither stores nor frees it.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr GBCreateAuxiliaryMapper(IntPtr mapper)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
			var result = default(IntPtr);
			Zennetia.SyraLor.Internal.GBError error;
			IntPtr errorText;
			// The returned handle is a new auxiliary mapper built from mapper. The caller owns
			// it separately.
			result = gbCreateAuxiliaryMapper(mapper, out error, out errorText);
			ErrorHandler.ThrowForError(error, errorText);
			return result;
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static int GBGetMapperStatus(IntPtr mapper)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
			var result = 0;
			Zennetia.SyraLor.Internal.GBError error;
			IntPtr errorText;
			result = gbGetMapperStatus(mapper, out error, out errorText);
			ErrorHandler.ThrowForError(error, errorText);
			return result;
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void GBFreeMapper(IntPtr mapper, bool disposing)
		{
			if (Zennetia.SyraLor.Settings.LoadError != null)
			{
				throw Zennetia.SyraLor.Settings.LoadError;
			}

			try {
				Zennetia.SyraLor.Internal.GBError error;
				IntPtr errorText;
				// The bool is passed straight to gbFreeMapper as its second argument.
				gbFreeMapper(mapper, disposing, out error, out errorText);
				ErrorHandler.ThrowForError(error, errorText);
			}catch (System.AccessViolationException ex){
				throw new System.AccessViolationException(ex.Message);
			}finally{}
		}
	}
}
