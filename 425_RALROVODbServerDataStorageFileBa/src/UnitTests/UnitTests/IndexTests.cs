/*
 * NUnit tests for the permanent file index. Init locates a data directory derived from the test
 * assembly and fails when it is absent. The round-trip test builds an index by merging in-memory
 * timelines into a permanent file, then reads that index back and writes it again to a second file
 * set. It checks that both files match from a fixed offset onward and then deletes all files in
 * the directory.
 */
using System;
using System.IO;
using System.Reflection;
using NUnit.Framework;
using RALROVO.Db.Server.DataStorage.FileBackend;
using RALROVO.Db.Server.Shared;
using RALROVO.Db.Server.Infrastructure.FileBackend;

namespace RALROVO.Db.Server.DataStorage.FileBackend.UnitTests.UnitTests
{
    [TestFixture]
    public class IndexTests
    {
        private const string UnitTestsDataPath = "UnitTestsData";
        internal string FilePath;

        private const string FileNamePfSet = "test_pfset";
        private const string FileName1 = "test_pf1";
        private const string FileName2 = "test_pf2";
        private const string FileName3 = "test_pf3";
        private const string FileName4 = "test_pf4";
        private const string FileName5 = "test_pf5";

        [SetUp]
        public void Init()
        {
            var assembly = Assembly.GetExecutingAssembly();
            // The path starts at the drive root of the assembly, not at the assembly's folder.
            string pathRoot = Path.GetPathRoot(assembly.Location);
            // assumption: the project directory is named the same as the text assembly. 
            string unitTestsProjectName = Path.GetFileNameWithoutExtension(assembly.Location).Replace(".UnitTests", "");
            // For an assembly named X.UnitTests.dll this gives UnitTestsData\X\help\rcwdata under
            // that root.
            FilePath = Path.Combine(pathRoot, UnitTestsDataPath, unitTestsProjectName, @"help\rcwdata");
            if (!Directory.Exists(FilePath))
                throw new InvalidOperationException("Directory is missing: " + FilePath);
        }

        [Test]
        public void FidxIndexRoundTripTest()
        {
            //--------- Create a index file ---------//

            var index = new PermanentFile(FilePath, FileName1, FilePath);

            var log = new MemoryLog();

            DateTime startTime = new DateTime(2012, 8, 01, 12, 0, 0, DateTimeKind.Utc);

            // Twenty timelines, test0 to test19, each get 10000 one-minute points; point i of
            // timeline j holds i + j, so timeline test3 starts at 3.
            for (int j = 0; j < 20; j++)
            {
                for (int i = 0; i < 10000; i++)
                {
                    var _parameters = new InsertDataParameters((double)i + j, startTime.AddMinutes(i), startTime.AddMinutes(i), TimeSpan.FromMinutes(1), false);
                    log.InsertData("test" + j.ToString(), _parameters);
                }
            }

            PermanentFileItem fileSet1 = new PermanentFileItem(index, PermanentFileState.ContainsDataAndIsReadyToBeUsed);
            fileSet1.Merge(null, log.GetAllTimeLines(), 200, 2000, true);
            // The index is read from the first segment file, named with the _fidx.s0 suffix.
            var indexFile1 = Path.Combine(FilePath, FileName1 + "_fidx.s0");

            //--------- Save the index as is, and read it again as index 2 ---------//

            PermanentFileIndex index2;
            using (var fileStream = File.OpenRead(indexFile1))
                index2 = PermanentFileIndex.ReadIndex(fileStream);

            //--------- Save it again ---------//

            using (var fileStream = new PreallocatedFileSet(FilePath, FileName1 + "_fidx2", true, 0x100000, 0x100000))
                PermanentFileIndex.WriteIndex(fileStream, index2);

            //----------- Check that the index 1 and 2 are identical -----------//

            var indexFile2 = Path.Combine(FilePath, FileName1 + "_fidx2.s0");
            // Bytes before offset 0x4B are not compared.
            Assert.True(Helpers.CompareFiles(indexFile1, indexFile2, 0x4B));

            //--------- Clean up ---------//

            Helpers.DeleteAllFiles(FilePath, string.Empty);
        }

        public void PfdxIndexRoundTripTest()
        {
        }
    }
}
