using System;
using System.IO;
using System.Linq;
using cytaRia;
using Xunit;

namespace Tests.cytaRia
{
    public class PathUtilsTests
    {
        [Fact]
        public void RelativePathTo_ClimbsToTheCommonRootThenDescends()
        {
            string expected = string.Join(Path.DirectorySeparatorChar.ToString(), "..", "c", "d");
            Assert.Equal(expected, PathUtils.RelativePathTo("/a/b", "/a/c/d"));
            Assert.Equal(expected, PathUtils.RelativePathTo("/a/b/", "/a/c/d"));
            Assert.Equal("", PathUtils.RelativePathTo("/a/b", "/a/b"));
            Assert.Throws<ArgumentNullException>(() => PathUtils.RelativePathTo(null, "/a"));
        }

        [Fact]
        public void IsValidFullPathname_AcceptsOnlyRootedPaths()
        {
            Assert.True(PathUtils.IsValidFullPathname(Path.Combine(Path.GetTempPath(), "x.txt")));
            Assert.False(PathUtils.IsValidFullPathname(Path.Combine("dir", "x.txt")));
            Assert.False(PathUtils.IsValidFullPathname(""));
        }
    }

    public class FileUtilsTests
    {
        static string[] ReadIni(string text)
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, text);
                return FileUtils.ReadIniFile(path).Select(s => s.Key + ":" + string.Join(",", s.Select(kv => kv.Key + "=" + kv.Value))).ToArray();
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ReadIniFile_GroupsValuesBySection()
        {
            Assert.Equal(new[] { "One:k=v=1,k=2", "Empty:", "Two:x=" },
                ReadIni("; comment\n[ One ]\n k = v=1 \nk=2\n\n[Empty]\n  [Two]  \nx=\n"));
        }

        [Theory]
        [InlineData("k=v\n", "Line 1: Value line before any section.")]
        [InlineData("[a]\n\n[b\n", "Line 3: Expected ']' while reading section name.")]
        [InlineData("[a] x\n", "Line 1: Non-whitespace characters after section name.")]
        [InlineData("[ ]\n", "Line 1: Empty section name.")]
        [InlineData("[a]\nnovalue\n", "Line 2: No '=' in value line.")]
        public void ReadIniFile_NamesTheFaultyLine(string text, string message)
        {
            Assert.Equal(message, Assert.Throws<FormatException>(() => ReadIni(text)).Message);
        }
    }

    public class FileTypesGroupTests
    {
        [Fact]
        public void Group_BuildsDialogFiltersAndMatchesExtensions()
        {
            var png = new FileType("PNG", ".png");
            var group = new FileTypesGroup("Images", new FileType("JPEG", ".jpg"), png);
            Assert.Equal("Images (*.jpg;*.png)|*.jpg;*.png|JPEG (*.jpg)|*.jpg|PNG (*.png)|*.png", group.OpenFileDialogFilter);
            Assert.Equal("JPEG (*.jpg)|*.jpg|PNG (*.png)|*.png", group.SaveFileDialogFilter);
            Assert.Same(png, group.MatchExtension("shot.PNG"));
            Assert.False(group.IsMatchExtension("shot.gif"));
            Assert.False(group.IsMatchExtension(null));
            Assert.Equal(Path.Combine("docs", "a.png"), png.SetExtension(Path.Combine("docs", "a.tmp")));
        }
    }
}
