// Type-only stand-in for the Windows Script Host interop types (IWshRuntimeLibrary), which exist
// only as a COM library on Windows. ZEROSystem creates the shell through COM, which is not
// available under Mono, so these types are never instantiated here.
namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string PathLink);
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }

        void Save();
    }
}
