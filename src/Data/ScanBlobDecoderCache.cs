/*
 * Maps line numbers to the range blob slice decoders that hold them, so a caller can fetch the
 * decoder for a line. Each decoder is stored once under every line number it reports, and Dispose
 * disposes every stored entry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Alrinor.Scanning.Measurement;
using System.Diagnostics.CodeAnalysis;

namespace Alrinor.Scanning.Data {
    public class ScanBlobDecoderCache : IDisposable
    {
		// Methods

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Add(IRangeBlobSliceDecoder decoder)
		{
			if (this.cache == null)
			{
				this.cache = new Dictionary<int, IRangeBlobSliceDecoder>();
			}
			foreach (int num in decoder.StoredLineNumbers)
			{
				// Dictionary.Add throws if the line number is already cached, so two decoders
				// cannot share a line, and lines added before the throw stay cached.
				this.cache.Add(num, decoder);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IRangeBlobSliceDecoder FindBlobSliceDecoder(int lineNumber)
		{
			if (this.cache == null)
			{
				return null;
			}
			// An empty cache or an unknown line gives null rather than an exception.
			if (!this.cache.ContainsKey(lineNumber))
			{
				return null;
			}
			return this.cache[lineNumber];
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			if (!this.disposed && this.cache != null)
			{
				foreach (IRangeBlobSliceDecoder decoder in this.cache.Values)
				{
					decoder.Dispose();
				}
				// Once the cache is set to null, lookups return null, and a later Add starts a new
				// dictionary.
				this.cache = null;
				GC.SuppressFinalize(this);
				this.disposed = true;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		~ScanBlobDecoderCache()
		{
			// Errors are ignored here so that a failing decoder does not throw from the finalizer
			// thread.
			try
			{
				this.Dispose();
			}
			catch
			{
			}
		}


		// Fields
		private Dictionary<int, IRangeBlobSliceDecoder> cache;
		private bool disposed;
    }
}
