namespace Extensions.FileSystem.Abstractions;

/// <summary>
/// File operations behind an interface, so callers can be given another file system.
/// </summary>
public interface IFile
{
    void Move(string sourceFileName, string destFileName, bool overwrite);
}

/// <summary>
/// The local file system.
/// </summary>
public class PhysicalFile : IFile
{
    public void Move(string sourceFileName, string destFileName, bool overwrite) =>
        System.IO.File.Move(sourceFileName, destFileName, overwrite);
}
