namespace NativeInterop
{
	using System;
	using System.Runtime.InteropServices;
	using Zennetia.SyraLor;
	using Zennetia.SyraLor.Repositories;
	using Zennetia.SyraLor.Mapping;
	using Zennetia;
	using System.Collections.Generic;

	internal class NativeMapHandle : IDisposable
	{
		/// <summary>
		/// (Internal) Pointer to the C object
		/// </summary>
		private System.IntPtr nativeHandle;
		/// <summary>
		/// (Internal) The Map Style
		/// </summary>
		private MapStyle mapStyle;

		/// <summary>
		/// (Internal) Indicates whether disposal of the object has occurred.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Creates the Native Map Style from the compiled bytes of a map style
		/// </summary>
		/// <param name="style">The map style to create the Native Map Style from</param>
		internal NativeMapHandle(MapStyle style)
		{
			this.mapStyle = style;
			this.nativeHandle = NativeMethods2.SyraLorVMCreate(this.mapStyle.CompiledBytes, this.mapStyle.CompiledBytes.Length);
		}

		/// <summary>
		/// Internal - Gets the Native Map Style pointer
		/// </summary>
		/// <returns>The Native Map Style pointer</returns>
		internal System.IntPtr GetNativeHandle()
		{
			return this.nativeHandle;
		}


		/// <summary>
		/// Walks the native linked list of block timings until a null Next pointer; an empty list
		/// yields empty statistics.
		/// </summary>
		internal static TimeStatistics ReadTimeStatistics(System.IntPtr handle)
		{
			IntPtr next = NativeMethods2.SyraLorVMGetTimeMeasurements(handle);
			var blocks = new List<NativeBlockTimeMeasurement>();

			while (next != IntPtr.Zero)
			{
				// Each node is copied into a managed struct, so the list stays valid only while
				// the native handle is alive.
				var native = (NativeBlockTimeMeasurement) Marshal.PtrToStructure(next, typeof (NativeBlockTimeMeasurement));

				blocks.Add(native);

				next = native.Next;
			}

			return new TimeStatistics(blocks);
		}
		internal TimeStatistics GetTimeStatistics()
		{
			IntPtr next = NativeMethods2.SyraLorVMGetTimeMeasurements(nativeHandle);
			var blocks = new List<NativeBlockTimeMeasurement>();

			while (next != IntPtr.Zero)
			{
				var native = (NativeBlockTimeMeasurement) Marshal.PtrToStructure(next, typeof (NativeBlockTimeMeasurement));

				blocks.Add(native);

				next = native.Next;
			}

			return new TimeStatistics(blocks);
		}
		
		/// <summary>
		/// Reinterprets the float's bits as an int without conversion, e.g. 1.0f becomes
		/// 0x3F800000.
		/// </summary>
		internal static int FloatToIntBits(float value)
		{
			return BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
		}

		internal static float IntBitsToFloat(int value)
		{
			return BitConverter.ToSingle(BitConverter.GetBytes(value), 0);
		}

		/// <summary>
		/// Narrows to float first, so precision beyond single is lost before the bits are packed.
		/// </summary>
		internal static int DoubleToIntBits(double value)
		{
			return FloatToIntBits((float) value);
		}

		internal void SetRenderParameters(double zoom,
			double scale, MapQuality quality, LatLon center,
			bool useCache, double detail,
			PixelBlendCallback blendCallback, float blendFactor)
		{
			// Slots 1 to 8 are fixed render parameters; slot 0 is left at zero.
			int[] hashParams = new int[this.mapStyle.Symbols.Count];
			int offset = MapStyle.ParameterKeys.Count;

			hashParams[1] = DoubleToIntBits(zoom);
			hashParams[2] = FloatToIntBits((float) quality);
			hashParams[3] = DoubleToIntBits(center.Lat);
			hashParams[4] = DoubleToIntBits(center.Lon);
			hashParams[5] = Repository.CurrentThreadRepository.HasGlobalData ? 1 : 0;
			hashParams[6] = (int) Settings.Platform;
			hashParams[7] = DoubleToIntBits(scale);
			hashParams[8] = DoubleToIntBits(detail);

			// Style-defined values are copied from the offset onward, so a parameter key count of
			// 8 or less never overwrites the fixed slots.
			Array.Copy(this.mapStyle.ParameterValues, offset, hashParams, offset, this.mapStyle.ParameterValues.Length - offset);

			NativeMethods2.SyraLorVMInit(this.nativeHandle, hashParams, blendCallback, blendFactor);
		}

		/// <summary>
		/// (Internal) Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing">True when called from Dispose, false when called from the finalizer</param>
		private void Dispose(bool disposing)
		{
			// Guards against freeing the native handle twice when both Dispose and the finalizer
			// run.
			if (!this.disposed)
			{
				NativeMethods2.SyraLorVMDestroy(this.nativeHandle);
			}

			this.disposed = true;
		}

		/// <summary>
		/// Disposes the object.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);

			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~NativeMapHandle()
		{
			this.Dispose(false);
		}

		internal void SetDetailLevel(int level)
		{
		}

		internal void SetTextScale(
			int level)
		{
		}
	}
}
