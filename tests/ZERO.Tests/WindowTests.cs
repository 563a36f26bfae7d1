/*
 * Checks that the StartupUri named in App.xaml matches a compiled BAML resource inside the built
 * Debug net48 executable.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Linq;
using Xunit;

namespace ZERO.Tests
{
    public class WindowTests
    {
        [Fact]
        public void StartupUri_NamesTheCompiledWindow()
        {
            // Five levels up from the test output folder is taken as the repository root.
            var root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));
            var startupUri = (string)XDocument.Load(Path.Combine(root, "SystemZERO_WPF", "src", "App.xaml")).Root.Attribute("StartupUri");
            // Resource keys are lowercase with a .baml extension, so a StartupUri of Main.xaml is
            // sought as main.baml.
            var resource = Path.ChangeExtension(startupUri.ToLowerInvariant(), ".baml");
            var exe = Path.Combine(root, "SystemZERO_WPF", "bin", "Debug", "net48", "SystemZERO_WPF.exe");

            using (var reader = new ResourceReader(Assembly.LoadFrom(exe).GetManifestResourceStream("SystemZERO_WPF.g.resources")))
            {
                Assert.Contains(resource, reader.Cast<DictionaryEntry>().Select(e => (string)e.Key));
            }
        }
    }
}
