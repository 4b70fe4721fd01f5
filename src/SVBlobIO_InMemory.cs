/*
 * Keeps one blob in memory, either as a UTF-8 string or as its zlib-compressed bytes, and converts
 * between the two lazily on read, caching the result. Setting either form discards the other, so
 * the form written last is the source for the next conversion. The local-storage read, write and
 * restore calls do nothing here.
 */
using System;
using System.Text;
using Ionic.Zlib;

public class SVBlobIO_InMemory : ISVLocalBlobStorage, ISVLocalBlobStorageImmediate
{
    private byte[] _compressedContents = null;
    private string _contents = null;
    
    #region ISVLocalBlobStorage Implementation
    // blob restore
    public Action<string, string> OnLocalBackupRestored { get; set; }

	public void ReadContentsFromLocalStorageImmediate(bool decompress)
	{
        return;
    }

	public void WriteContentsToLocalStorageImmediate()
	{
        return;
    }
	#endregion
	
    #region ISVBlobStorage Implementation
	public bool IsValid()
	{
		return (this.Contents != null);
	}
	
	public bool IsNew()
	{
		return false;
	}
    
    public byte[] CompressedContents 
    {
        get {
            // Compression runs only on the first read after Contents was set; if it returns null,
            // nothing is cached and the next read tries again.
            if ((_compressedContents == null) && (_contents != null))
            {
                byte[] gzippedData = SVZip.ConvertBytesZlib(System.Text.Encoding.UTF8.GetBytes(_contents), Ionic.Zlib.CompressionMode.Compress);
                if (gzippedData != null)
                {
                    _compressedContents = gzippedData;
                }
            }
            return _compressedContents;
        }
        set {
            // This is a reference comparison, so assigning the same array instance keeps the
            // cached string.
            if (_compressedContents != value)
            {
                _compressedContents = value;
                _contents = null;
            }
        }
    }
    
    public string Contents 
    {
        get {
            if ((_contents == null) && (_compressedContents != null))
            {
                byte[] unzippedBlob = SVZip.ConvertBytesZlib(_compressedContents, Ionic.Zlib.CompressionMode.Decompress);
                if (unzippedBlob != null)
                {
                    _contents = System.Text.Encoding.UTF8.GetString(unzippedBlob, 0, unzippedBlob.Length);
                }
            }
            return _contents;
        }
        set {
            // String inequality compares text, so assigning equal text keeps the cached compressed
            // bytes.
            if (_contents != value)
            {
                _contents = value;
                _compressedContents = null;
            }
        }
    }
    
    public bool Restore()
    {
        return false;
    }

    public void DeleteBlobFromLocalStorage()
    {
        // Clearing both forms makes IsValid return false.
        this.Contents = null;
        this.CompressedContents = null;
    }
    #endregion
}
