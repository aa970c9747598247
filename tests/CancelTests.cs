/*
 * Checks that a cancelled clean puts back what DeleteC1Folders renamed: it makes the renamed files
 * and folder on disk, fills Vars._renamedFilesAndFolders with the matching Old and New records and
 * lets DirectoryOps.RevertC1Folders rename them back.
 */
using GrapeCity.Installers.VelteNorCleaner.Operations;
using System;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace GrapeCity.Installers.VelteNorCleaner.Tests
{
    public class CancelTests
    {
        [Fact]
        public void RevertC1FoldersPutsRenamedFilesAndFoldersBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "VelteNor");
            // Disk as it stands after renaming: folder Sub is now 0, a.txt is 0.fl holding a, and
            // Sub\b.txt is 0\0.fl holding b.
            Directory.CreateDirectory(Path.Combine(dir, "0"));
            File.WriteAllText(Path.Combine(dir, "0.fl"), "a");
            File.WriteAllText(Path.Combine(dir, "0", "0.fl"), "b");
            // dir\a.txt and dir\Sub\b.txt as DeleteC1Folders renames them: files first, then folders,
            // then the files of the renamed folders.
            Vars._renamedFilesAndFolders = new XDocument(new XElement("C1Cleaner",
                new XElement("Files",
                    Renamed("File", Path.Combine(dir, "a.txt"), Path.Combine(dir, "0.fl")),
                    Renamed("File", Path.Combine(dir, "0", "b.txt"), Path.Combine(dir, "0", "0.fl"))),
                new XElement("Dirs",
                    Renamed("Dir", Path.Combine(dir, "Sub"), Path.Combine(dir, "0")))));
            try
            {
                DirectoryOps.RevertC1Folders();

                Assert.Equal("a", File.ReadAllText(Path.Combine(dir, "a.txt")));
                Assert.Equal("b", File.ReadAllText(Path.Combine(dir, "Sub", "b.txt")));
                // Sub must be the only subfolder, so no folder named 0 is left behind.
                Assert.Equal(new[] { Path.Combine(dir, "Sub") }, Directory.GetDirectories(dir));
            }
            finally
            {
                // Deletes the GUID folder above VelteNor, so nothing is left even when an assert
                // fails.
                Directory.Delete(Path.GetDirectoryName(dir), true);
            }
        }

        private static XElement Renamed(string kind, string oldName, string newName)
        {
            return new XElement(kind, new XAttribute("Old", oldName), new XAttribute("New", newName));
        }
    }
}
