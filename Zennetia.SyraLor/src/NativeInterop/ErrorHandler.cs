/*
 * Turns a native error code and a pointer to a native UTF-8 error message into a thrown managed
 * exception. ThrowForError returns quietly only for GBError.None. For every other code it copies
 * the message into a managed string, then releases the native message through
 * NativeMethods2.FreeErrorMessage unless the code is OutOfMemory. It then throws the exception
 * type mapped to that code. After a call with any code other than None, the caller must not use
 * the context pointer again, because it has been freed in every case except OutOfMemory.
 */
using System;

namespace NativeInterop 
{
	class ErrorHandler
	{
		/// <summary>
		/// Returns normally only when errorCode is None; every other path ends in a throw,
		/// including codes not listed, which reach the default branch.
		/// </summary>
		internal static void ThrowForError ( Zennetia.SyraLor.Internal.GBError errorCode, IntPtr context )
		{
			// For None, context is neither read nor freed.
			if ( errorCode == Zennetia.SyraLor.Internal.GBError.None )
			{
				return;
			}
			
			// The message is copied before the native buffer is released; doing these steps the
			// other way round would read freed memory.
			string msg = Zennetia.SyraLor.StringUtil.FromNativeUtf8 ( context );
			
			// For OutOfMemory the context pointer is left unfreed, yet msg is still passed to the
			// thrown exception.
			if ( errorCode != Zennetia.SyraLor.Internal.GBError.OutOfMemory )
			{
				NativeMethods2.FreeErrorMessage ( context );
			}
			
			switch ( errorCode )
			{
				case Zennetia.SyraLor.Internal.GBError.NoSuchRepository:
					throw new Zennetia.SyraLor.Exceptions.NoSuchRepositoryException ( msg );
				case Zennetia.SyraLor.Internal.GBError.OutOfMemory:
					throw new OutOfMemoryException ( msg );
				case Zennetia.SyraLor.Internal.GBError.RoutingMustHaveTwoOrMoreDifferentStops:
					throw new Zennetia.SyraLor.Exceptions.NotEnoughStopsException ( msg );
				// A routing memory failure and an exceeded memory limit both surface as the same
				// RoutingOutOfMemoryException.
				case Zennetia.SyraLor.Internal.GBError.RoutingOutOfMemory:
				case Zennetia.SyraLor.Internal.GBError.RouterExceededMemoryLimit:
					throw new Zennetia.SyraLor.Exceptions.RoutingOutOfMemoryException ( msg );
				case Zennetia.SyraLor.Internal.GBError.CouldNotMapFile:
					throw new Zennetia.SyraLor.Exceptions.CouldNotMapFileException ( msg );
				case Zennetia.SyraLor.Internal.GBError.NotImplemented:
					throw new NotImplementedException ( msg );
				case Zennetia.SyraLor.Internal.GBError.InvalidCamFile:
					throw new Zennetia.SyraLor.Exceptions.InvalidCamFileException ( msg );
				case Zennetia.SyraLor.Internal.GBError.InvalidAuxiliaryLayer:
					throw new Zennetia.SyraLor.Exceptions.InvalidAuxiliaryLayerException ( msg );
				case Zennetia.SyraLor.Internal.GBError.FailedToDecodePNG:
					throw new Zennetia.SyraLor.Exceptions.FailedToDecodePNGException ( msg );
				case Zennetia.SyraLor.Internal.GBError.InternalRouteError:
					throw new Zennetia.SyraLor.Exceptions.InternalRoutingException ( msg );
				// Several open-related codes share FileCanNotBeOpenedException: CouldNotOpenFile
				// and TemporaryInputOutputOperation here, and PathNotFound, InvalidFileName and
				// InsufficientFilePermissions below; only FileNotFound maps to
				// System.IO.FileNotFoundException.
				case Zennetia.SyraLor.Internal.GBError.CouldNotOpenFile:
				case Zennetia.SyraLor.Internal.GBError.TemporaryInputOutputOperation:
					throw new Zennetia.SyraLor.Exceptions.FileCanNotBeOpenedException ( msg );
				case Zennetia.SyraLor.Internal.GBError.FileNotFound:
					throw new System.IO.FileNotFoundException ( msg );
				case Zennetia.SyraLor.Internal.GBError.PathNotFound:
					throw new Zennetia.SyraLor.Exceptions.FileCanNotBeOpenedException ( msg );
				case Zennetia.SyraLor.Internal.GBError.InvalidFileName:
					throw new Zennetia.SyraLor.Exceptions.FileCanNotBeOpenedException ( msg );
				case Zennetia.SyraLor.Internal.GBError.InsufficientFilePermissions:
					throw new Zennetia.SyraLor.Exceptions.FileCanNotBeOpenedException ( msg );
				case Zennetia.SyraLor.Internal.GBError.WritingNotSupported:
					throw new InvalidOperationException ( msg );
				case Zennetia.SyraLor.Internal.GBError.WriteFailed:
					throw new Zennetia.SyraLor.Exceptions.WriteFailureException ( msg );
				case Zennetia.SyraLor.Internal.GBError.ReadFailed:
					throw new Zennetia.SyraLor.Exceptions.ReadFailureException ( msg );
				case Zennetia.SyraLor.Internal.GBError.SeekFailed:
					throw new Zennetia.SyraLor.Exceptions.SeekFailureException ( msg );
				case Zennetia.SyraLor.Internal.GBError.GetFileSizeFailed:
					throw new Zennetia.SyraLor.Exceptions.GetFileSizeFailureException ( msg );
				case Zennetia.SyraLor.Internal.GBError.CorruptData:
					throw new Zennetia.SyraLor.Exceptions.DataProblemException ( msg );
				case Zennetia.SyraLor.Internal.GBError.FailedToFindPNGInCache:
					throw new Zennetia.SyraLor.Exceptions.InternalFailureException ( msg );
				// This case ignores the native message and uses a fixed text instead.
				case Zennetia.SyraLor.Internal.GBError.MaxOpenGBFSFilesExceeded:
					throw new Zennetia.SyraLor.Exceptions.FileCanNotBeOpenedException ( "The max number of concurrently open GBFS files has been exceeded." );
				case Zennetia.SyraLor.Internal.GBError.JournalFileTooOld:
					throw new Zennetia.SyraLor.JournalTooOldException ( msg );
				case Zennetia.SyraLor.Internal.GBError.JournalFileVersionNotEqual:
					throw new Zennetia.SyraLor.JournalVersionUnsupported ( msg );
				case Zennetia.SyraLor.Internal.GBError.JournalDataSetHashNotEqual:
					throw new Zennetia.SyraLor.JournalDataSetHashNotEqual ( msg );
				// Both cancellation codes, this one and DataQueryCanceled, throw without passing
				// the native message on.
				case Zennetia.SyraLor.Internal.GBError.AbortRequested:
					throw new Zennetia.SyraLor.Exceptions.RouteCanceledException ();
				case Zennetia.SyraLor.Internal.GBError.MapStyleVersionMismatch:
					throw new Zennetia.SyraLor.Exceptions.MapStyleVersionMismatchException ( msg );
				case Zennetia.SyraLor.Internal.GBError.InvalidRepositoryManifest:
					throw new Zennetia.SyraLor.Exceptions.InvalidRepositoryManifestException ( msg );
				case Zennetia.SyraLor.Internal.GBError.InvalidAccessPath:
					throw new Zennetia.SyraLor.InternalAPI.Routing.AccessPath.InvalidAccessPathException ( msg );
				// This exception takes an array of messages, so the single native message is
				// wrapped in a one-element array.
				case Zennetia.SyraLor.Internal.GBError.RouteStopTooFarAway:
					throw new Zennetia.SyraLor.Exceptions.RouteStopTooFarAwayException ( new string[] { msg } );
				case Zennetia.SyraLor.Internal.GBError.LinkWithIdNotFound:
					throw new Zennetia.SyraLor.InternalAPI.Routing.AccessPath.LinkWithIdNotFoundException ( msg );
				case Zennetia.SyraLor.Internal.GBError.DataQueryCanceled:
					throw new Zennetia.SyraLor.Exceptions.DataQueryCanceledException ();
				case Zennetia.SyraLor.Internal.GBError.DataQueryLimitReached:
					throw new Zennetia.SyraLor.Exceptions.DataQueryLimitReachedException ( msg );
				// Unmapped codes keep the raw error code alongside the message, so the caller can
				// still see the value.
				default:
					throw new Zennetia.SyraLor.Exceptions.UnspecifiedFatalException ( errorCode, msg );
			}
		}
	}
}
