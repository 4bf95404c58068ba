/*
 * Runs FileAnalyzeVS802.Analyze_all_files against packages built in a unique temp folder per test.
 * The split-mode tests (mode 0) place values at fixed offsets in a 4 MiB random buffer and append
 * a FAT image made with mkfs.fat and mtools, so those tools must be on PATH. The full-mode test
 * (mode 1) only checks a byte-for-byte copy. The constructor creates the folders the analyzer
 * writes to, and Dispose removes the whole tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using VS802_Update.Cls;
using Xunit;

namespace VS802_Update.Tests
{
    public class FileAnalyzeVS802Tests : IDisposable
    {
        /// <summary>
        /// Ends with a separator because every path below is built by concatenation, e.g. dir +
        /// "fat.img".
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "vs802_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        private readonly FileAnalyzeVS802 analyzer = new FileAnalyzeVS802();

        public FileAnalyzeVS802Tests()
        {
            // Points the analyzer's output into this test's folder; the two subfolders are created
            // as Program does before analysing.
            analyzer.baseDirectory = dir;
            Directory.CreateDirectory(dir + @"temp\loader");
            Directory.CreateDirectory(dir + @"temp\files");
        }

        public void Dispose()
        {
            // Recursive, so the package, the image and all extracted output go with the folder.
            Directory.Delete(dir, true);
        }

        private static byte[] Bytes(int length, int seed)
        {
            var bytes = new byte[length];
            // Seeded, so every run builds identical packages.
            new Random(seed).NextBytes(bytes);
            return bytes;
        }

        private static void Run(string program, string arguments)
        {
            // Starts the tool directly; any nonzero exit code fails the test.
            var start = new ProcessStartInfo(program, arguments) { UseShellExecute = false };
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void SplitModeWritesTheImagesAndTheFilesOfTheFatImage()
        {
            byte[] recovery = Bytes(700, 1), app = Bytes(3000, 2), rootFile = Bytes(2000, 3), subFile = Bytes(5000, 4);
            // 4 MiB of random filler; the FAT image starts right after it.
            var package = Bytes(0x400000, 5);
            // An int 1 at 0x10200, the recovery length at 0x10204 and the name "RECOVERY" 16 bytes
            // further on; the recovery bytes go at 0x13000.
            Array.Copy(BitConverter.GetBytes(1), 0, package, 0x10200, 4);
            Array.Copy(BitConverter.GetBytes(recovery.Length), 0, package, 0x10204, 4);
            Array.Copy(Encoding.ASCII.GetBytes("RECOVERY\0\0\0\0\0\0\0\0"), 0, package, 0x10204 + 16, 16);
            Array.Copy(recovery, 0, package, 0x13000, recovery.Length);
            package[0x11000 + 51] = 1;
            // Byte 1 at 0x11000+51 and "0:" at +53; the FAT files are then expected under
            // temp\files\0.
            Array.Copy(Encoding.ASCII.GetBytes("0:"), 0, package, 0x11000 + 53, 2);
            // The app length goes at 0xFF000 and the app bytes at 0x100000.
            Array.Copy(BitConverter.GetBytes(app.Length), 0, package, 0xFF000, 4);
            Array.Copy(app, 0, package, 0x100000, app.Length);

            string image = dir + "fat.img";
            File.WriteAllBytes(dir + "root.bin", rootFile);
            File.WriteAllBytes(dir + "sub.bin", subFile);
            // A 1440 KiB FAT image with ROOT.BIN in the root and DATA inside SUB.
            Run("mkfs.fat", "-C " + image + " 1440");
            Run("mmd", "-i " + image + " ::/SUB");
            Run("mcopy", "-i " + image + " " + dir + "root.bin ::/ROOT.BIN");
            Run("mcopy", "-i " + image + " " + dir + "sub.bin ::/SUB/DATA");
            string path = dir + "package.bin";
            File.WriteAllBytes(path, package.Concat(File.ReadAllBytes(image)).ToArray());

            string error;
            Assert.True(analyzer.Analyze_all_files(path, true, true, 0, out error), error);
            // Split mode leaves full_update_flag false.
            Assert.False(analyzer.full_update_flag);
            // The bootloader is the first 0x10000 bytes of the package.
            Assert.Equal(package.Take(0x10000), File.ReadAllBytes(dir + @"temp\loader\bootloader.bin"));
            Assert.Equal(recovery, File.ReadAllBytes(dir + @"temp\loader\recovery.bin"));
            Assert.Equal(app, File.ReadAllBytes(dir + @"temp\files\app.bin"));
            // The image's tree is reproduced with its names, uppercase included.
            Assert.Equal(rootFile, File.ReadAllBytes(dir + @"temp\files\0\ROOT.BIN"));
            Assert.Equal(subFile, File.ReadAllBytes(dir + @"temp\files\0\SUB\DATA"));
        }

        [Fact]
        public void SplitModeReadsAPackageThatIsOpenForReadingElsewhere()
        {
            string path = dir + "package.bin";
            File.WriteAllBytes(path, new byte[0x400000]);
            string error;
            // File.OpenRead shares the file for reading only, so this passes only if the analyzer
            // opens the package without asking for write access; an all-zero 4 MiB package is
            // accepted.
            using (File.OpenRead(path))
            {
                Assert.True(analyzer.Analyze_all_files(path, true, true, 0, out error), error);
            }
        }

        [Fact]
        public void SplitModeFailsWhenThePartitionCannotBeMounted()
        {
            // The "0:" marker is set, but the bytes after 4 MiB are zeros rather than a FAT image,
            // so mounting fails and the exact mount-failure message is expected.
            var package = new byte[0x410000];
            package[0x11000 + 51] = 1;
            Array.Copy(Encoding.ASCII.GetBytes("0:"), 0, package, 0x11000 + 53, 2);
            File.WriteAllBytes(dir + "package.bin", package);
            string error;
            Assert.False(analyzer.Analyze_all_files(dir + "package.bin", true, true, 0, out error));
            Assert.Equal("解析文件失败！", error);
        }

        [Fact]
        public void FullModeCopiesThePackage()
        {
            var package = Bytes(5000, 6);
            File.WriteAllBytes(dir + "full.bin", package);
            string error;
            // Mode 1 needs no layout: a 5000-byte file is accepted, sets full_update_flag and is
            // copied unchanged.
            Assert.True(analyzer.Analyze_all_files(dir + "full.bin", true, true, 1, out error));
            Assert.True(analyzer.full_update_flag);
            Assert.Equal(package, File.ReadAllBytes(dir + @"temp\files\VS802_Full_Update.bin"));
        }

        [Fact]
        public void SplitModeRefusesAPackageShorterThanItsLayout()
        {
            // 32 KiB and 2 MiB are both rejected with the parse-error message, while the 4 MiB
            // all-zero package above is accepted.
            File.WriteAllBytes(dir + "short.bin", Bytes(0x8000, 7));
            string error;
            Assert.False(analyzer.Analyze_all_files(dir + "short.bin", true, true, 0, out error));
            Assert.Equal("解析错误！", error);

            File.WriteAllBytes(dir + "short.bin", new byte[0x200000]);
            Assert.False(analyzer.Analyze_all_files(dir + "short.bin", true, true, 0, out error));
            Assert.Equal("解析错误！", error);
        }
    }
}
