/*
 * Wraps native entry points for mappers, a VM handle, a file layer, point-address binaries,
 * address ranges, time zones and line renderers, and every wrapper follows the same steps. It
 * first rethrows Settings.LoadError, so no native call is tried after the library failed to load.
 * It then calls the native function with two extra out parameters, error and errorMessage. It
 * hands those to ErrorHandler.ThrowForError, which turns a native failure into a managed exception
 * before any result is returned. An AccessViolationException raised during the native call is
 * caught and rethrown, and the wrappers themselves neither store nor free the IntPtr handles they
 * pass along.
 */
using System;
using System.Runtime.ExceptionServices;

using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;

namespace NativeInterop
{
	internal partial class NativeMethods2
	{
		/// <summary>
		/// HandleProcessCorruptedStateExceptions lets the catch block below receive an access
		/// violation raised inside native code, which the .NET Framework runtime otherwise does not
		/// deliver to managed handlers. Every wrapper in this class carries the attribute for that
		/// reason.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		internal static void FreeUpMapperMemory(IntPtr mapper, MapperFreeUpMode mode)
		{
			// Settings.LoadError holds the exception from a failed native library load. Rethrowing
			// that same object makes each later call fail with the original cause rather than
			// attempting the P/Invoke.
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				GBError error;
				IntPtr errorMessage;
				gbFreeUp(
					mapper, mode,
					out error, out errorMessage
				);
				// ThrowForError reads the error code and message pointer that the native call
				// wrote. It runs before the method returns, so a failed native call reaches the
				// caller as an exception and not as a silent return.
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ave)
			{
				// Only the message is copied into the new exception, so the caller does not get
				// the original exception object or its stack trace.
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void GBFreeVectorMapper(IntPtr mapper, bool disposing)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				GBError error;
				IntPtr errorMessage;
				// disposing is forwarded unchanged. Apart from the native entry point, this
				// wrapper differs from GBFreeUpVectorMapper only in taking a bool instead of a
				// MapperFreeUpMode.
				gbFreeVectorMapper(
					mapper, disposing,
					out error, out errorMessage
				);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}

		[HandleProcessCorruptedStateExceptions]
		internal static void GBFreeUpVectorMapper(IntPtr mapper, MapperFreeUpMode mode)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				GBError error;
				IntPtr errorMessage;
				// Same shape as FreeUpMapperMemory, but it calls gbFreeUpVectorMapper instead of
				// gbFreeUp, so the two are not interchangeable for the same mapper pointer kind.
				gbFreeUpVectorMapper(
					mapper, mode,
					out error, out errorMessage
				);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void GBDoBlt(IntPtr hwnd, IntPtr mapper)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				GBError error;
				IntPtr errorMessage;
				// The window handle and the mapper pointer are forwarded unchanged, and neither is
				// checked for zero here.
				gbDoBlt(
					hwnd, mapper,
					out error, out errorMessage
				);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr SyraLorVMCreate(byte[] data, int length)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				IntPtr result = default(IntPtr);
				GBError error;
				IntPtr errorMessage;
				// length travels next to the array instead of being taken from data.Length. The
				// number of bytes the native side is told about is therefore whatever the caller
				// passes.
				result = syraLorVMCreate(
					data, length,
					out error, out errorMessage
				);
				// On a native error the handle in result is discarded, because ThrowForError
				// throws before the return below.
				ErrorHandler.ThrowForError(error, errorMessage);

				return result;
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void SyraLorVMDestroy(IntPtr handle)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				GBError error;
				IntPtr errorMessage;
				syraLorVMDestroy(
					handle,
					out error, out errorMessage
				);
				// The handle is passed by value, so this call cannot clear the caller's copy. The
				// caller still holds the old IntPtr after this returns.
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr SyraLorVMGetTimeMeasurements(IntPtr handle)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				IntPtr result = default(IntPtr);
				GBError error;
				IntPtr errorMessage;
				result = syraLorVMGetTimeMeasurements(
					handle,
					out error, out errorMessage
				);
				// The measurement pointer is returned as a raw IntPtr, and no copy or
				// interpretation of the data it points to happens here.
				ErrorHandler.ThrowForError(error, errorMessage);

				return result;
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static int SyraLorWarningCount(IntPtr handle)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				int count = 0;
				GBError error;
				IntPtr errorMessage;
				// The int count comes straight from native code for this handle, with no
				// adjustment on the managed side.
				count = syraLorWarningCount(
					handle,
					out error, out errorMessage
				);
				ErrorHandler.ThrowForError(error, errorMessage);

				return count;
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static unsafe char** SyraLorGetWarnings(IntPtr handle)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				// The result is a raw native array of character pointers. This wrapper neither
				// reads nor copies the strings and gives no element count of its own.
				char** result = default(char**);
				GBError error;
				IntPtr errorMessage;
				result = syraLorGetWarnings(
					handle,
					out error, out errorMessage
				);
				ErrorHandler.ThrowForError(error, errorMessage);

				return result;
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void SetGetPostcodeSplitterFunction(PostcodeLookup.NativeLookupCallback callback)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				GBError error;
				IntPtr errorMessage;
				// The delegate is marshalled into a native function pointer for this call. The
				// garbage collector does not know native code keeps that pointer, so the caller
				// must hold a reference to the delegate for as long as native code may invoke it.
				// This method keeps none.
				setGetPostcodeSplitterFunction(
					callback,
					out error, out errorMessage
				);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static unsafe IntPtr GBFSOpen(string path)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				IntPtr file = default(IntPtr);
				// Appending "\x0" before encoding gives native code a NUL-terminated UTF-8 string,
				// so "a.dat" becomes six bytes ending in 0. The fixed statement pins the array so
				// the pointer stays valid for the call inside the block.
				fixed (byte* pathBytes = System.Text.Encoding.UTF8.GetBytes(path + "\x0"))
				{
					GBError error;
					IntPtr errorMessage;
					// The returned file handle is meant to be closed with GBFSClose.
					file = gbfsOpen(
						pathBytes,
						out error, out errorMessage
					);
					ErrorHandler.ThrowForError(error, errorMessage);
				}
				// file is returned after the fixed block ends. It is a handle value produced by
				// native code, not a pointer into the pinned path array, so unpinning the array
				// does not affect it.
				return file;
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void GBFSClose(IntPtr file)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				GBError error;
				IntPtr errorMessage;
				gbfsClose(
					file,
					out error, out errorMessage
				);
				// A close that fails in native code still surfaces as an exception here, so
				// callers that close in cleanup paths may see it.
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static uint GBFSRead(IntPtr file, IntPtr buffer, uint count)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				uint value = 0;
				GBError error;
				IntPtr errorMessage;
				// buffer is an unmanaged pointer, so this wrapper cannot compare count with the
				// buffer's size. The uint returned by native code is passed back unchanged once
				// the error check passes.
				value = gbfsRead(
					file, buffer, count,
					out error, out errorMessage
				);
				ErrorHandler.ThrowForError(error, errorMessage);

				return value;
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void GBFSSeek(IntPtr file, uint offset, int origin)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				GBError error;
				IntPtr errorMessage;
				// offset is a uint, so a negative move cannot be expressed through this signature.
				// origin is forwarded as a plain int with no range check here.
				gbfsSeek(
					file, offset, origin,
					out error, out errorMessage
				);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static uint GBFSTell(IntPtr file)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				uint value = 0;
				GBError error;
				IntPtr errorMessage;
				value = gbfsTell(
					file,
					out error, out errorMessage
				);
				// The position comes back as a uint, the same type as GBFSSeek's offset parameter.
				ErrorHandler.ThrowForError(error, errorMessage);

				return value;
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static unsafe uint GBFSFileExists(string path)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				uint code = default(uint);
				// The path is encoded and pinned the same way as in GBFSOpen. The native
				// call must run while the array is pinned, and a null path becomes the one-byte
				// string "\0".
				fixed (byte* pathBytes = System.Text.Encoding.UTF8.GetBytes(path + "\x0"))
				{
					GBError error;
					IntPtr errorMessage;
					code = gbfsFileExists(
						pathBytes,
						out error, out errorMessage
					);
					ErrorHandler.ThrowForError(error, errorMessage);
				}
				// The result is a raw uint code rather than a bool, and its meaning is left to the
				// caller.
				return code;
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr PointAddressBinaryGetHeader(IntPtr binary)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				IntPtr result = default(IntPtr);
				GBError error;
				IntPtr errorMessage;
				result = pointAddressBinaryGetHeader(
					binary,
					out error, out errorMessage
				);
				// The header pointer refers to native memory reached through binary. Nothing is
				// copied into managed memory here.
				ErrorHandler.ThrowForError(error, errorMessage);

				return result;
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr PointAddressBinaryGetLinkRecord(IntPtr binary, UInt64 linkId)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				IntPtr result = default(IntPtr);
				GBError error;
				IntPtr errorMessage;
				// linkId is a 64-bit unsigned value passed unchanged. If no error is reported, the
				// record pointer is returned as is.
				result = pointAddressBinaryGetLinkRecord(
					binary, linkId,
					out error, out errorMessage
				);
				ErrorHandler.ThrowForError(error, errorMessage);

				return result;
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr PointAddressBinaryGetLinkIds(IntPtr binary, uint startOffset, int pageSize,
			out int count, out uint nextPageOffset)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				IntPtr result = default(IntPtr);
				GBError error;
				IntPtr errorMessage;
				// The count and nextPageOffset values are written by native code. They are only
				// meaningful when ThrowForError does not throw.
				result = pointAddressBinaryGetLinkIds(
					binary, startOffset, pageSize,
					out count, out nextPageOffset,
					out error, out errorMessage
				);
				ErrorHandler.ThrowForError(error, errorMessage);

				return result;
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void PointAddressBinaryGetAddressTrieLevel(IntPtr binary, uint startOffset,
			out int valueCount, out int childCount, out IntPtr values, out IntPtr children)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				GBError error;
				IntPtr errorMessage;
				// C# requires out parameters to be assigned before a method returns. Here the
				// P/Invoke call assigns all four, and if ThrowForError then throws, the caller
				// never observes them.
				pointAddressBinaryGetAddressTrieLevel(
					binary, startOffset,
					out valueCount, out childCount, out values, out children,
					out error, out errorMessage
				);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static int PointAddressBinaryIsPossibleStreetNumber(IntPtr binary, IntPtr repository, byte[] streetNumber)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				int count = 0;
				GBError error;
				IntPtr errorMessage;
				// streetNumber is passed as a byte array with no length argument and no terminator
				// appended here, unlike the path strings in GBFSOpen. The int result is returned
				// unchanged.
				count = pointAddressBinaryIsPossibleStreetNumber(
					binary, repository, streetNumber,
					out error, out errorMessage
				);
				ErrorHandler.ThrowForError(error, errorMessage);

				return count;
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static uint GetGlobalVersion()
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				uint value = 0;
				GBError error;
				IntPtr errorMessage;
				// The native function takes no input besides the two error outputs. The version
				// number is whatever uint it returns.
				value = syraLorGetVersion(
					out error, out errorMessage
				);
				ErrorHandler.ThrowForError(error, errorMessage);

				return value;
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void SetDebugLogCallback(DebugLog.DebugLogCallback callback)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				GBError error;
				IntPtr errorMessage;
				// Like the postcode splitter callback, the marshalled delegate is only valid while
				// the caller keeps it alive, because native code may call it after this method
				// returns.
				initLogFunction(
					callback,
					out error, out errorMessage
				);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void SetStackExtractor(GBMarshalHelper.ExtractStackDelegate extractor)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				GBError error;
				IntPtr errorMessage;
				// The extractor delegate is registered with native code under the same lifetime
				// rule as the other callbacks in this class.
				registerStackExtractor(
					extractor,
					out error, out errorMessage
				);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr SyraLorQueryAddressRanges(FeatureInfo featureInfo)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				IntPtr ranges = default(IntPtr);
				GBError error;
				IntPtr errorMessage;
				// The returned ranges pointer is meant to be released with
				// SyraLorQueryAddressRangesCleanup.
				ranges = syraLorQueryAddressRanges(
					featureInfo,
					out error, out errorMessage
				);
				ErrorHandler.ThrowForError(error, errorMessage);

				return ranges;
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void SyraLorQueryAddressRangesCleanup(IntPtr ranges)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				GBError error;
				IntPtr errorMessage;
				// ThrowForError still runs after the release, so a failing cleanup surfaces as an
				// exception instead of being ignored.
				syraLorQueryAddressRangesCleanup(
					ranges,
					out error, out errorMessage
				);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void GetOffsetSeconds(ref Zennetia.SyraLor.TimeZone timeZone, long time, out long offsetSeconds)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				GBError error;
				IntPtr errorMessage;
				// timeZone is passed by ref, so native code reads the caller's struct in place,
				// and any change it writes is visible to the caller afterwards. time is forwarded
				// as a long with no unit conversion here.
				getOffsetSeconds(
					ref timeZone, time, out offsetSeconds,
					out error, out errorMessage
				);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void SyraLorTimeZoneGetTimeZoneDetails(int fileNo, int timeZoneNumber, out Zennetia.SyraLor.TimeZone timeZone)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				GBError error;
				IntPtr errorMessage;
				// The time zone out value is filled by native code for the given file and time zone
				// number. It is only meaningful if the error check passes.
				syraLorTimeZoneGetTimeZoneDetails(
					fileNo, timeZoneNumber, out timeZone,
					out error, out errorMessage
				);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static IntPtr MakeNativeLineRenderer(LatLon[] points, int length, int argb,
			float width, ref NativeArrowProperties properties)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				IntPtr result = default(IntPtr);
				GBError error;
				IntPtr errorMessage;
				// length is the number of points read and must stay within points.Length, because
				// native code reads the array directly. argb is the line colour. The returned
				// renderer is meant to be released with DeleteNativeLineRenderer.
				result = makeNativeLineRenderer(
					points, length, argb,
					width, ref properties,
					out error, out errorMessage
				);
				ErrorHandler.ThrowForError(error, errorMessage);

				return result;
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
		[HandleProcessCorruptedStateExceptions]
		internal static void DeleteNativeLineRenderer(IntPtr renderer)
		{
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			try
			{
				GBError error;
				IntPtr errorMessage;
				// The renderer pointer is forwarded unchanged. Passing a pointer that did not come
				// from MakeNativeLineRenderer is not detected on the managed side.
				deleteNativeLineRenderer(
					renderer,
					out error, out errorMessage
				);
				ErrorHandler.ThrowForError(error, errorMessage);
			}
			catch (AccessViolationException ave)
			{
				throw new AccessViolationException(ave.Message);
			}
			finally { }
		}
	}
}
