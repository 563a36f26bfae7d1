// Stand-in for WPF's System.Windows.Window (PresentationFramework), which Mono does not have.
// ZEROShared.Zero holds a field of this type, so Mono cannot load Zero without an assembly of this
// name beside the program. The Windows Forms programs only create and pass it; nothing is shown.
namespace System.Windows
{
    public class Window
    {
    }
}
