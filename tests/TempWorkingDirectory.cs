using System;
using System.IO;
using Xunit;

// The modules write their files as "<working directory>\<name>", which on Linux lands beside the
// working directory: these tests work in a folder inside a fresh temporary folder, one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PimVirtualModules.Tests
{
    [CollectionDefinition("Working directory")]
    public class WorkingDirectoryCollection : ICollectionFixture<TempWorkingDirectory> { }

    public class TempWorkingDirectory : IDisposable
    {
        private readonly string m_Previous = Directory.GetCurrentDirectory();

        public TempWorkingDirectory()
        {
            Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Root, "work"));
            Directory.SetCurrentDirectory(Path.Combine(Root, "work"));
        }

        public string Root { get; }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(m_Previous);
            Directory.Delete(Root, true);
        }
    }
}
