using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The core keeps static state (cached paths, the shared connections), so every test runs in one collection.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Hymn.Tests
{
    internal static class TestSetup
    {
        public static readonly string DataHome = Path.Combine(Path.GetTempPath(), "hymn-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Before any Hymn type loads: a fresh LocalApplicationData, and the platform the program's start sets.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(DataHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            Platform.Name = Platform.PlatformName.WPF;
        }
    }
}
