/*
 * Round-trip tests for both archive handlers. The constructor builds Drivers\Setup, holding
 * setup.inf and a nested Help\readme.txt. Each test packs that folder, unpacks it into
 * Drivers\Out\ and checks that both file contents and the nested folder came back.
 */
using System.IO;
using Xunit;

namespace CyreZo.Tests
{
    public class ArchiveTests
    {
        private readonly string path;

        public ArchiveTests()
        {
            path = AppFolder.Create();
            AppFolder.Open(path);
            Directory.CreateDirectory(Path.Combine(path, "Drivers", "Setup", "Help"));
            File.WriteAllText(Path.Combine(path, "Drivers", "Setup", "setup.inf"), "[Version]");
            File.WriteAllText(Path.Combine(path, "Drivers", "Setup", "Help", "readme.txt"), "read me");
        }

        private void AssertUnpacked(string folder)
        {
            Assert.Equal("[Version]", File.ReadAllText(Path.Combine(path, "Drivers", folder, "setup.inf")));
            Assert.Equal("read me", File.ReadAllText(Path.Combine(path, "Drivers", folder, "Help", "readme.txt")));
        }

        [Fact]
        public void CreateCabThenExtractCabGivesBackTheFolder()
        {
            Assert.True(Cabhandler.Instance.CreateCab(path, "Drivers\\Setup", "Drivers\\setup.cab"));
            // The destination ends in a separator and is given relative to the folder, like the
            // source.
            Assert.True(Cabhandler.Instance.ExtractCab(path, "Drivers\\setup.cab", "Drivers\\Out\\"));
            AssertUnpacked("Out");
        }

        [Fact]
        public void CreateArchiveThenExtractArchiveGivesBackTheFolder()
        {
            Assert.True(LhaHandler.Instance.CreateArchive(path, "Drivers\\Setup", "Drivers\\setup.lzh"));
            Assert.True(LhaHandler.Instance.ExtractArchive(path, "Drivers\\setup.lzh", "Drivers\\Out\\"));
            AssertUnpacked("Out");
        }
    }
}
