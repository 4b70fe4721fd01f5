using System;

/// <summary>
/// A save blob held as text and as compressed bytes.
/// </summary>
public interface ISVBlobStorage
{
	bool IsValid();
	bool IsNew();
	byte[] CompressedContents { get; set; }
	string Contents { get; set; }
	bool Restore();
	void DeleteBlobFromLocalStorage();
}

/// <summary>
/// A save blob kept on the device, with a backup that can be restored.
/// </summary>
public interface ISVLocalBlobStorage : ISVBlobStorage
{
	Action<string, string> OnLocalBackupRestored { get; set; }
}

/// <summary>
/// A local save blob read and written at once rather than in the background.
/// </summary>
public interface ISVLocalBlobStorageImmediate : ISVLocalBlobStorage
{
	void ReadContentsFromLocalStorageImmediate(bool decompress);
	void WriteContentsToLocalStorageImmediate();
}
