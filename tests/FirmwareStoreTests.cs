/*
 * Tests DriveFirmwareManager's firmware store on a temporary folder of its own for each test,
 * using files that FirmwareBytes builds. Each test instance gets new store and source folders with
 * unique names, and Dispose deletes both with everything in them. Files meant to be added are
 * first written to the source folder, so adding them has to copy them into the store. The tests
 * check the listing order, the version folder that added files go into, the removal of emptied
 * folders, which versions have a file with the factory application, and the rejection of files
 * that are not firmware.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Seldelio.DctEthernetComms.DCT;
using Seldelio.DctEthernetComms.Interfaces;
using Xunit;

namespace Seldelio.DctEthernetComms.Tests
{
    /// <summary>
    /// Firmware files made in the format that FirmwareFile's top comment gives.
    /// </summary>
    internal static class FirmwareBytes
    {
        /// <summary>
        /// Flag values written to header byte 16; the tests use FactoryApplication to make files
        /// whose FactoryApplicationIncluded is true.
        /// </summary>
        public const byte BootLoaderOnly = 0x01;
        public const byte FactoryApplication = 0x02;

        public static byte[] Make(string version, byte flags = 0, int programLength = 3000)
        {
            // The header comes first, then the program: with the default, HeaderLength + 3000
            // bytes.
            byte[] bytes = new byte[FirmwareFile.HeaderLength + programLength];
            // The signature is written at offset 0 and the ASCII version from offset 4; the
            // versions used here are at most six characters.
            Encoding.ASCII.GetBytes(FirmwareFile.Signature).CopyTo(bytes, 0);
            Encoding.ASCII.GetBytes(version).CopyTo(bytes, 4);
            bytes[16] = flags;
            // Each program byte is its own index modulo 256, so the content is not all zeros and
            // copies can be compared byte for byte.
            for (int i = FirmwareFile.HeaderLength; i < bytes.Length; i++)
            {
                bytes[i] = (byte)i;
            }
            return bytes;
        }
    }

    /// <summary>
    /// DriveFirmwareManager's store on a folder of its own. Its paths are joined with '\', which
    /// needs MONO_IOMAP=all under Mono.
    /// </summary>
    public class FirmwareStoreTests : IDisposable
    {
        /// <summary>
        /// "N" gives 32 hex digits without hyphens, so each test instance gets folder names of its
        /// own.
        /// </summary>
        private readonly string store = Path.Combine(Path.GetTempPath(), "fwstore-" + Guid.NewGuid().ToString("N"));
        private readonly string source = Path.Combine(Path.GetTempPath(), "fwsource-" + Guid.NewGuid().ToString("N"));

        public FirmwareStoreTests()
        {
            Directory.CreateDirectory(this.store);
            Directory.CreateDirectory(this.source);
        }

        public void Dispose()
        {
            // Recursive, so the version folders that adding creates are removed as well.
            Directory.Delete(this.store, true);
            Directory.Delete(this.source, true);
        }

        private string SourceFile(string name, byte[] bytes)
        {
            string path = Path.Combine(this.source, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public void StoreListsItsFirmwareFilesNewestMinorVersionFirst()
        {
            Directory.CreateDirectory(Path.Combine(this.store, "V2.9.3"));
            // The store is read both in its root and in version folders, while readme.txt must not
            // appear in the listing.
            File.WriteAllBytes(Path.Combine(this.store, "V2.9.3", "old.30p"), FirmwareBytes.Make("2.9.3"));
            File.WriteAllBytes(Path.Combine(this.store, "app.30x"), FirmwareBytes.Make("2.14.0", FirmwareBytes.FactoryApplication));
            File.WriteAllBytes(Path.Combine(this.store, "plain.30p"), FirmwareBytes.Make("2.14.0"));
            File.WriteAllText(Path.Combine(this.store, "readme.txt"), "not firmware");

            var manager = new DriveFirmwareManager(this.store);

            // 2.14.0 must come before 2.9.3, so minor versions are compared as numbers (14 > 9); a
            // comparison as text would put "2.9" first.
            Assert.Equal(new[] { "plain.30p", "app.30x", "old.30p" }, manager.FirmwareVersions.Select(f => Path.GetFileName(f.Path)));
            Assert.Equal(new[] { "2.14.0", "2.14.0", "2.9.3" }, manager.FirmwareVersions.Select(f => f.Version));
        }

        [Fact]
        public void AddedFileIsCopiedIntoItsVersionFolderAndListedOnce()
        {
            var manager = new DriveFirmwareManager(this.store);
            string file = this.SourceFile("new.30p", FirmwareBytes.Make("2.14.1"));

            IFirmware added = manager.AddFirmwareFile(file);
            // Adding the same file a second time must not produce a second entry.
            manager.AddFirmwareFile(file);

            Assert.Equal("2.14.1", added.Version);
            // The copy goes into a folder named "V" followed by the version, so 2.14.1 lands in
            // V2.14.1, byte for byte the same as the source.
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(this.store, "V2.14.1", "new.30p")));
            Assert.Single(manager.FirmwareVersions);
            // A new manager reads the store from disk, so this also checks that no duplicate file
            // was written.
            Assert.Single(new DriveFirmwareManager(this.store).FirmwareVersions);
        }

        [Fact]
        public void RemovedFileGoesWithItsFolderOnceEmpty()
        {
            var manager = new DriveFirmwareManager(this.store);
            IFirmware first = manager.AddFirmwareFile(this.SourceFile("a.30p", FirmwareBytes.Make("2.14.1")));
            IFirmware second = manager.AddFirmwareFile(this.SourceFile("b.30x", FirmwareBytes.Make("2.14.1", FirmwareBytes.FactoryApplication)));
            string folder = Path.Combine(this.store, "V2.14.1");

            // Removing a file deletes it from disk, but the folder stays while b.30x is still in
            // it.
            manager.RemoveFirmwareFile(first);
            Assert.False(File.Exists(Path.Combine(folder, "a.30p")));
            Assert.True(File.Exists(Path.Combine(folder, "b.30x")));

            manager.RemoveFirmwareFile(second);
            Assert.Empty(manager.FirmwareVersions);
            // The second removal empties V2.14.1, so the folder itself must go.
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void FirmwareWithAppIsAvailableOnlyForAVersionThatHasIt()
        {
            File.WriteAllBytes(Path.Combine(this.store, "plain.30p"), FirmwareBytes.Make("2.14.0"));
            File.WriteAllBytes(Path.Combine(this.store, "app.30x"), FirmwareBytes.Make("2.14.0", FirmwareBytes.FactoryApplication));
            File.WriteAllBytes(Path.Combine(this.store, "old.30p"), FirmwareBytes.Make("2.9.3"));
            var manager = new DriveFirmwareManager(this.store);

            // The plain 2.14.0 file counts as having the application available because app.30x has
            // the same version; 2.9.3 has no such file, and null gives false instead of throwing.
            Assert.True(manager.FirmwareWithAppAvailable(manager.FirmwareVersions.First(f => f.Version == "2.14.0" && !f.FactoryApplicationIncluded)));
            Assert.False(manager.FirmwareWithAppAvailable(manager.FirmwareVersions.Single(f => f.Version == "2.9.3")));
            Assert.False(manager.FirmwareWithAppAvailable(null));
        }

        [Fact]
        public void FileThatIsNotFirmwareIsInvalidAndNotAdded()
        {
            byte[] text = Encoding.ASCII.GetBytes("This is a text file, long enough for a firmware header.");
            var manager = new DriveFirmwareManager(this.store);

            Assert.False(new FirmwareFile(text).ValidFirmware);
            // An empty array, too short even for the header, must give false instead of throwing.
            Assert.False(new FirmwareFile(new byte[0]).ValidFirmware);
            // AddFirmwareFile returns null for a file that is not firmware and copies nothing, so
            // the store stays without files or version folders.
            Assert.Null(manager.AddFirmwareFile(this.SourceFile("text.30p", text)));
            Assert.Empty(manager.FirmwareVersions);
            Assert.Empty(Directory.EnumerateFileSystemEntries(this.store));
        }
    }
}
