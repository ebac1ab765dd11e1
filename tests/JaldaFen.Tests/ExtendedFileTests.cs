using System.Collections.Generic;
using System.Linq;
using JaldaFen.ProceedureDialog;
using Xunit;

namespace JaldaFen.Tests
{
    /// <summary>
    /// The file-name rules that "Append unique id" and the library copies rest on: a numbered
    /// copy "name(n).ext" and the numeric order of copies.
    /// </summary>
    public class ExtendedFileTests
    {
        [Fact]
        public void NumberedName_IsSplitIntoBaseAndNumber()
        {
            ExtendedFile file = new ExtendedFile(@"docs/report(3).docx");

            Assert.Equal(3, file.AppendedID);
            Assert.Equal("report", file.BaseFileName);
            Assert.Equal("report(3).docx", file.FileName);
        }

        [Fact]
        public void TextInBrackets_IsNotANumber()
        {
            ExtendedFile file = new ExtendedFile(@"docs/report(a).docx");

            Assert.Equal(-1, file.AppendedID);
            Assert.Equal("report(a)", file.BaseFileName);
        }

        [Fact]
        public void Copies_SortPlainNameFirstThenByNumber_SameBaseByFullName_SentinelLast()
        {
            List<ExtendedFile> files = new List<ExtendedFile>
            {
                ExtendedFile.BiggestElement, new ExtendedFile("a(10).txt"), new ExtendedFile("a.txt"), new ExtendedFile("a(2).txt"), new ExtendedFile("a.doc")
            };

            files.Sort(ExtendedFile.FromLessToGreatestCompare);

            Assert.Equal(new[] { "a.doc", "a.txt", "a(2).txt", "a(10).txt", null }, files.Select(f => f.FileName).ToArray());
            // Same base name and number: the full name orders them, so the merge walks meet the clash.
            Assert.True(new ExtendedFile("a.doc") < new ExtendedFile("a.txt"));
            Assert.True(new ExtendedFile("a.txt") > new ExtendedFile("a.doc"));
        }
    }
}
