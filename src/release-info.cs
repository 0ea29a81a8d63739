/// <summary>
/// Declares four mutable classes that only hold data: release details, a versioned list of file
/// records, and an installed-state record with its shortcuts.
/// </summary>
public sealed class ReleaseInfo
{
  public string version;
  public string sha256;
  public string url;
  public long bytes;
  public long unpacked_bytes;
}

public sealed class FileRecord
{
  public string path;
  public string sha256;
  public long bytes;
}

public sealed class FileManifest
{
  public string version;
  /// <summary>
  /// Nothing initializes this array, so it stays null until assigned.
  /// </summary>
  public FileRecord[] files;
}

public sealed class Installed
{
  public string version;
  public string package_sha256;
  public string root;
  public string id;
  public string[] shortcuts;
}
