using System;
using System.IO;
using System.Runtime.InteropServices;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace PelroNex.Tests
{
    /// <summary>
    /// The test runner loads shadow copies of the assemblies from another folder, where Mono does
    /// not find the native stand-ins; loading them once from the build folder lets every later
    /// DllImport of "mocalib.dll" and "fliravi.dll" resolve to them.
    /// </summary>
    internal static class NativeLibraries
    {
        [DllImport("libdl.so.2")]
        static extern IntPtr dlopen(string file, int mode);

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Load()
        {
            var folder = Path.GetDirectoryName(new Uri(typeof(NativeLibraries).Assembly.CodeBase).LocalPath);
            foreach (var library in new[] { "libmocalib.so", "libfliravi.so" })
                dlopen(Path.Combine(folder, library), 0x102);
        }
    }
}
