using System;
using System.IO;
using handletiav14;
using Xunit;

// CHandleTiaV14 keeps its results in static fields and its settings live in the registry.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace handletiav14.Tests
{
    /// <summary>
    /// The sample project under tests/data/Plant, copied beside the test assembly.
    /// </summary>
    internal static class Sample
    {
        public static string Folder(params string[] parts)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "Plant", Path.Combine(parts));
        }

        public static string Project => Folder("Plant.ap14");

        public static CHandleTiaV14 Open()
        {
            CHandleTiaV14 handle = new CHandleTiaV14();
            Assert.Equal(0, handle.StartTIA(0));
            Assert.Equal(0, handle.OpenProject(Project));
            return handle;
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
