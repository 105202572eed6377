/*
 * Wraps native library entry points: feature names, page caches, a tree handle with query and
 * result iteration, text conversion, logging, bitmaps and PNG files, an index build, allocation
 * callbacks, link data and name-information objects. Every wrapper runs the same steps. It
 * rethrows Settings.LoadError if loading failed, invokes a delegate field that reports a GBError
 * plus a message pointer, and lets ErrorHandler.ThrowForError turn that status into an exception.
 * Native access violations are caught and rethrown as new managed exceptions. Raw IntPtr handles
 * pass in and out unchanged, and no wrapper releases what another returns, so callers own every
 * pointer they receive.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Text;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;

namespace NativeInterop
{
	internal partial class NativeMethods2 {

		/// <summary>
		/// The attribute lets the catch below see access violations raised inside native code,
		/// which the .NET Framework runtime otherwise does not deliver to managed catch blocks;
		/// every wrapper in this file depends on it for its catch clause to work.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static void GetFeatureNames(FeatureInfo feature, ref GBMarshalHelper.Names names) {
			// The exception stored when loading failed is rethrown on each call, so callers get
			// the original load failure instead of a failure from invoking a delegate that could
			// not be set up.
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// names is passed by reference, so the native side fills the caller's struct in
				// place rather than returning a copy.
				getStreetBasenames.Invoke(feature, ref names, out error, out errorMessage);
				// The error code and its message pointer are always handed back together, and
				// ThrowForError is the only place that turns a native failure into an exception; a
				// call that skipped it would ignore native errors silently.
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ex) {
				// Throwing a freshly created exception rather than rethrowing makes it an ordinary
				// managed exception that callers without the attribute can catch; only the message
				// survives, and the native stack trace and original exception are dropped.
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void EnableFilePageCache() {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// This call takes no input and only reports a status, so ThrowForError is the only
				// outcome the caller can observe.
				enableFilePageCache.Invoke(out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void PageCacheRecreateStaticStreetPageCache() {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// The wrapper passes no arguments; what is rebuilt is decided entirely on the
				// native side.
				pageCacheRecreateStaticStreetPageCache.Invoke(out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void GbPagerDestroyPagerCache() {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// Like the other cache calls, success is silent and failure surfaces only through
				// ThrowForError.
				gbPagerDestroyPagerCache.Invoke(out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr OpenBKTree(IntPtr fileName, int fileNo) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// The result is returned only after ThrowForError, so a failed open throws and the
				// caller never receives a pointer it would have to close; fileName is an
				// already-marshalled native pointer whose memory the caller must keep valid for
				// the call.
				IntPtr result = openBKTree.Invoke(fileName, fileNo, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
				return result;
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void QueryBKTree(IntPtr bkTree, IntPtr text) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// The query itself returns nothing to the caller; results are reached through the
				// iterator pointer from GetBKResultIterator, which also takes a tree handle.
				queryBKTree.Invoke(bkTree, text, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void CloseBKTree(IntPtr handle) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// After this call the handle must not be passed to any other wrapper; nothing here
				// clears or tracks it.
				closeBKTree.Invoke(handle, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr GetBKResultIterator(IntPtr handle) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// The iterator pointer is handed back unchanged; releasing it is up to the caller
				// through FreeBKResultIterator.
				IntPtr result = getBKResultIterator.Invoke(handle, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
				return result;
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static int BKResultIteratorMoveNext(IntPtr iterator) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// The integer from native code is passed through without interpretation, so the
				// caller decides what value ends the iteration.
				int result = bkResultIteratorMoveNext.Invoke(iterator, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
				return result;
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void BKResultGetResult(IntPtr iterator, out IntPtr text, out uint itemCount) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// text and itemCount are written directly into the caller's variables by the
				// native call, so they may already hold values even when ThrowForError then
				// throws.
				bkResultGetResult.Invoke(iterator, out text, out itemCount, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static unsafe void BKResultGetResultItems(IntPtr iterator, uint* buffer) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				bkResultGetResultItems.Invoke(iterator, buffer, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void FreeBKResultIterator(IntPtr iterator) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// Freeing goes through the same status check, so a failure while freeing also
				// raises an exception.
				freeBKResultIterator.Invoke(iterator, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr DdgcSplitChars() {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// The returned pointer refers to native memory; this wrapper neither copies nor
				// frees it.
				IntPtr result = ddgcSplitChars.Invoke(out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
				return result;
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void StripAccentsUtf32(IntPtr source, IntPtr destination) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// Both buffers are raw pointers with no lengths, so the caller must size
				// destination for whatever the native side writes.
				stripAccentsUtf32.Invoke(source, destination, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static int GetGlobalWaitingThreadsCount() {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// The count is read once per call and returned unchanged; it can differ on the
				// next call.
				int result = getGlobalWaitingThreadsCount.Invoke(out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
				return result;
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static unsafe void SetLoggingFolder(string path) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				// The string is encoded as UTF-8 with an appended zero byte so native code
				// receives a terminated byte string; for example "logs" becomes five bytes, and
				// "é" alone becomes three (two for the letter plus the terminator). A null path
				// concatenates to "\0", giving a single zero byte. fixed pins the array so the
				// garbage collector cannot move it during the call.
				fixed (byte* bytes = Encoding.UTF8.GetBytes(path + "\0")) {
					GBError error;
					IntPtr errorMessage;
					// The pinned buffer is released when the fixed block exits, so the pointer is
					// only valid for the duration of this call.
					setLoggingFolder.Invoke(bytes, out error, out errorMessage);
					ErrorHandler.ThrowForError(error, errorMessage);
				}
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static int DeleteHBITMAP(IntPtr bitmap) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// The native return value is handed back unchanged alongside the status check.
				int result = deleteHBITMAP.Invoke(bitmap, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
				return result;
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void Blit(IntPtr source, IntPtr destination, int width, int height) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// width and height are forwarded without range checks; neither buffer size is
				// verified here against them.
				blit.Invoke(source, destination, width, height, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static unsafe void SyraLorCreateIndexDirect(ref IntPtr index, string text) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				// The text is encoded and pinned as in SetLoggingFolder; index is passed by
				// reference, so the native call can replace the caller's pointer variable.
				fixed (byte* bytes = Encoding.UTF8.GetBytes(text + "\0")) {
					GBError error;
					IntPtr errorMessage;
					syraLorCreateIndexDirect.Invoke(ref index, bytes, out error, out errorMessage);
					ErrorHandler.ThrowForError(error, errorMessage);
				}
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static int BuildStreetsIndex() {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// The integer result is returned only when ThrowForError does not throw.
				int result = buildStreetsIndex.Invoke(out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
				return result;
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void RegisterAllocInfo(GetAllocInfoDelegate callback) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// The managed delegate is marshalled to a function pointer that stays valid only
				// while the delegate object is reachable; nothing in this wrapper holds a
				// reference, so the caller must keep it alive for as long as native code may call
				// it.
				getAllocatorInformation.Invoke(callback, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void RegisterTrackedAlloc(GetTrackedAllocDelegate callback) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// The same lifetime rule for the callback delegate holds here as in
				// RegisterAllocInfo.
				getTrackedAllocs.Invoke(callback, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void GetLinkExtraData(FeatureInfo street, uint linkNo, out LinkExtraData extraInfo) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// extraInfo is filled by the native call for the given street and link number;
				// linkNo is not range-checked here.
				getLinkExtraData.Invoke(street, linkNo, out extraInfo, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void LoadPng(IntPtr fileName, out int width, out int height) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// Only the dimensions come back; no image data is returned to the caller.
				loadPng.Invoke(fileName, out width, out height, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void InflatePngGdi(IntPtr fileName, out int width, out int height, out IntPtr bitmap) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// The bitmap pointer is returned as-is, and this wrapper does not release it; the
				// caller owns it.
				inflatePngGdi.Invoke(fileName, out width, out height, out bitmap, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void InflatePngRaw(IntPtr fileName, out int width, out int height, out IntPtr bitmap) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// Same outputs as InflatePngGdi but through a separate native entry point; the
				// bitmap pointer is again left for the caller to release.
				inflatePngRaw.Invoke(fileName, out width, out height, out bitmap, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr SyraLorUtilSanityCheckStructUnpacking() {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// The returned pointer is passed through without being read or freed here.
				IntPtr result = syraLorUtilSanityCheckStructUnpacking.Invoke(out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
				return result;
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr CreateNameInformation(int fileNo, uint rawOffset) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// The native object pointer returned here is what GetNameInfo and
				// DeleteNameInformation take as input.
				IntPtr result = createNameInformation.Invoke(fileNo, rawOffset, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
				return result;
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void DeleteNameInformation(IntPtr nameInformation) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// After deletion the pointer must not be passed to GetNameInfo again; nothing here
				// nulls it.
				deleteNameInformation.Invoke(nameInformation, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void GetNameInfo(IntPtr nameInformation, out GBMarshalHelper.gb_name_info info) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// The wrapper name and the delegate field differ; this calls
				// getMoreNameInformation and fills the caller's struct through the out parameter.
				getMoreNameInformation.Invoke(nameInformation, out info, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void GetNormalizedString(int fileNo, IntPtr input, IntPtr output, uint outputLength) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// outputLength travels with the output pointer so the native side receives the
				// buffer size; its unit is not fixed in this wrapper.
				getNormalizedString.Invoke(fileNo, input, output, outputLength, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void GetNormalizedStringSet(int fileNo, IntPtr input, IntPtr output, uint outputLength) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr errorMessage;
				// Same arguments as GetNormalizedString but dispatched to a separate native entry
				// point.
				getNormalizedStringSet.Invoke(fileNo, input, output, outputLength, out error, out errorMessage);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}
	}
}
