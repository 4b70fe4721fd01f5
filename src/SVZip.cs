using System;
using Ionic.Zlib;

/// <summary>
/// Zlib compression of save data.
/// </summary>
public static class SVZip
{
	/// <summary>
	/// Compresses or decompresses the data; null when it can't be processed.
	/// </summary>
	public static byte[] ConvertBytesZlib(byte[] data, CompressionMode mode)
	{
		try
		{
			return mode == CompressionMode.Compress ? ZlibStream.CompressBuffer(data) : ZlibStream.UncompressBuffer(data);
		}
		catch (Exception)
		{
			return null;
		}
	}
}
