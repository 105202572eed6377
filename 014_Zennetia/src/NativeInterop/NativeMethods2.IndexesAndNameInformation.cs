using System;
using System.Runtime.ExceptionServices;
using System.Text;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;

namespace NativeInterop
{
	internal partial class NativeMethods2 {

		/// <summary>
		/// HandleProcessCorruptedStateExceptions is required on .NET Framework 4 and later for the
		/// catch below to see an AccessViolationException raised inside native code; without it the
		/// runtime skips the handler and tears the process down.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static void GetFeatureNames(FeatureInfo feature, ref GBMarshalHelper.Names names) {
			// Every wrapper checks the stored load failure first, so a missing or broken native
			// library surfaces as the original load error rather than as an entry-point failure on
			// each call.
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				getStreetBasenames.Invoke(feature, ref names, out error, out data);
				// The error code and its data pointer are always handed back together, and
				// ThrowForError is the only place that turns a native failure into an exception; a
				// call that skipped it would ignore native errors silently.
				ErrorHandler.ThrowForError(error, data);
			}
			catch (AccessViolationException ex) {
				// A fresh AccessViolationException is thrown instead of a bare rethrow so callers
				// without this attribute still receive it as an ordinary, catchable exception;
				// only the message survives, not the native stack trace.
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void Initialize2() {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				enableFilePageCache.Invoke(out error, out data);
				ErrorHandler.ThrowForError(error, data);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void Shutdown2() {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				pageCacheRecreateStaticStreetPageCache.Invoke(out error, out data);
				ErrorHandler.ThrowForError(error, data);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void ResetState() {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				gbPagerDestroyPagerCache.Invoke(out error, out data);
				ErrorHandler.ThrowForError(error, data);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr GetHandleByIndex(IntPtr handle, int index) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				IntPtr result = openBKTree.Invoke(handle, index, out error, out data);
				ErrorHandler.ThrowForError(error, data);
				return result;
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void SetHandlePair(IntPtr handle, IntPtr item) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				queryBKTree.Invoke(handle, item, out error, out data);
				ErrorHandler.ThrowForError(error, data);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void ReleaseHandle3(IntPtr handle) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				closeBKTree.Invoke(handle, out error, out data);
				ErrorHandler.ThrowForError(error, data);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr GetHandleOwner(IntPtr handle) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				IntPtr result = getBKResultIterator.Invoke(handle, out error, out data);
				ErrorHandler.ThrowForError(error, data);
				return result;
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static int GetHandleCount(IntPtr iterator) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				int result = bkResultIteratorMoveNext.Invoke(iterator, out error, out data);
				ErrorHandler.ThrowForError(error, data);
				return result;
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void QueryHandleBuffer(IntPtr iterator, out IntPtr item, out uint count) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				bkResultGetResult.Invoke(iterator, out item, out count, out error, out data);
				ErrorHandler.ThrowForError(error, data);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static unsafe void SetHandleBuffer(IntPtr iterator, uint* buffer) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				bkResultGetResultItems.Invoke(iterator, buffer, out error, out data);
				ErrorHandler.ThrowForError(error, data);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void CloseHandle4(IntPtr iterator) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				freeBKResultIterator.Invoke(iterator, out error, out data);
				ErrorHandler.ThrowForError(error, data);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr CreateDefaultHandle() {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				IntPtr result = ddgcSplitChars.Invoke(out error, out data);
				ErrorHandler.ThrowForError(error, data);
				return result;
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void LinkHandles(IntPtr source, IntPtr destination) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				stripAccentsUtf32.Invoke(source, destination, out error, out data);
				ErrorHandler.ThrowForError(error, data);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static int GetStatusCode() {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				int result = getGlobalWaitingThreadsCount.Invoke(out error, out data);
				ErrorHandler.ThrowForError(error, data);
				return result;
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static unsafe void SetFilePath(string path) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				// The native side expects a NUL-terminated UTF-8 buffer, so the terminator is
				// appended before encoding; the array stays pinned only for the duration of the
				// fixed block, so the native call must not keep the pointer after it returns.
				fixed (byte* bytes = Encoding.UTF8.GetBytes(path + "\0")) {
					GBError error;
					IntPtr data;
					setLoggingFolder.Invoke(bytes, out error, out data);
					ErrorHandler.ThrowForError(error, data);
				}
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static int GetRecordCount(IntPtr bitmap) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				int result = deleteHBITMAP.Invoke(bitmap, out error, out data);
				ErrorHandler.ThrowForError(error, data);
				return result;
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void SetRange(IntPtr source, IntPtr destination, int width, int height) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				blit.Invoke(source, destination, width, height, out error, out data);
				ErrorHandler.ThrowForError(error, data);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static unsafe void SetNameString(ref IntPtr index, string text) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				// Same NUL-terminated UTF-8 convention as the logging folder path; the index is
				// passed by reference because the native call may replace the handle.
				fixed (byte* bytes = Encoding.UTF8.GetBytes(text + "\0")) {
					GBError error;
					IntPtr data;
					syraLorCreateIndexDirect.Invoke(ref index, bytes, out error, out data);
					ErrorHandler.ThrowForError(error, data);
				}
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static int GetLastCount() {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				int result = buildStreetsIndex.Invoke(out error, out data);
				ErrorHandler.ThrowForError(error, data);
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
				IntPtr data;
				getAllocatorInformation.Invoke(callback, out error, out data);
				ErrorHandler.ThrowForError(error, data);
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
				IntPtr data;
				getTrackedAllocs.Invoke(callback, out error, out data);
				ErrorHandler.ThrowForError(error, data);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void GetLinkExtraData2(FeatureInfo features, uint index, out LinkExtraData extraInfo) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				getLinkExtraData.Invoke(features, index, out extraInfo, out error, out data);
				ErrorHandler.ThrowForError(error, data);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void GetSizeInfo(IntPtr image, out int width, out int height) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				loadPng.Invoke(image, out width, out height, out error, out data);
				ErrorHandler.ThrowForError(error, data);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void GetExtendedInfo(IntPtr image, out int width, out int height, out IntPtr bitmap) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				inflatePngGdi.Invoke(image, out width, out height, out bitmap, out error, out data);
				ErrorHandler.ThrowForError(error, data);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void GetTrackedInfo(IntPtr image, out int width, out int height, out IntPtr bitmap) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				inflatePngRaw.Invoke(image, out width, out height, out bitmap, out error, out data);
				ErrorHandler.ThrowForError(error, data);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr CreateDefaultContext() {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				IntPtr result = syraLorUtilSanityCheckStructUnpacking.Invoke(out error, out data);
				ErrorHandler.ThrowForError(error, data);
				return result;
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr GetContextByIndex(int count, uint flags) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				IntPtr result = createNameInformation.Invoke(count, flags, out error, out data);
				ErrorHandler.ThrowForError(error, data);
				return result;
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void FreeContext(IntPtr context) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				deleteNameInformation.Invoke(context, out error, out data);
				ErrorHandler.ThrowForError(error, data);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void GetNameInfo(IntPtr context, out GBMarshalHelper.gb_name_info info) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				getMoreNameInformation.Invoke(context, out info, out error, out data);
				ErrorHandler.ThrowForError(error, data);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void ApplyOffset(int count, IntPtr source, IntPtr destination, uint flags) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				getNormalizedString.Invoke(count, source, destination, flags, out error, out data);
				ErrorHandler.ThrowForError(error, data);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void ApplyRelativeOffset(int count, IntPtr source, IntPtr destination, uint flags) {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try {
				GBError error;
				IntPtr data;
				getNormalizedStringSet.Invoke(count, source, destination, flags, out error, out data);
				ErrorHandler.ThrowForError(error, data);
			}
			catch (AccessViolationException ex) {
				throw new AccessViolationException(ex.Message);
			}
		}
	}
}
