using LayerManager.Helpers;
using System.IO;
using Xunit;
using static LayerManager.Helpers.MiscHelpers;

namespace LayerManager.Tests
{
    [Collection("Lama")]
    public class FilePathTests
    {
        [Theory]
        [InlineData("", false, false)]
        [InlineData("lama-no-such-folder/Test.lama", false, false)]
        [InlineData(".lama", false, false)]
        [InlineData("Test.lamaproject", false, false)]
        [InlineData("Test.lamaproject", true, true)]
        public void ALamaFilePathNeedsAnExistingFolderANameAndTheExtension(string name, bool project, bool valid)
        {
            // An empty name is passed as a blank path, not as the temp folder itself.
            string path = name == "" ? " " : Path.Combine(Path.GetTempPath(), name);
            Assert.Equal(valid, path.IsValidLamaFilePath(project ? LamaFileExtension.lamaproject : LamaFileExtension.lama));
        }

        [Fact]
        public void TheFolderOfAWindowsPathIsFound()
        {
            // A Windows path with backslashes is split at its last folder.
            Assert.True(TryGetFolderPath(@"C:\Plans\Test.lama", out string folder));
            Assert.Equal(@"C:\Plans", folder);
        }
    }
}
