/*
 * Checks the result connection's life cycle against the results file on disk, its refusal to open
 * damaged files, the listing of result files and connection IDs, and the packing of solution and
 * collection indexes into one int. HasResults follows the file, while IsActive follows Open and
 * Close. Deactivate both closes the run and removes its file.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Syrofen.Water.Darwin.Scheduler.Engine.Domain.Tests
{
    public class SchedulerResultDataConnectionTests
    {
        [Fact]
        public void OpenCloseAndDeactivateFollowTheResultsFile()
        {
            using SchedulerHost host = new SchedulerHost();
            int runID = SchedulerHost.OptimizedRunID;
            Assert.False(host.Connection.HasResults(runID));
            host.Run(runID);

            Assert.True(host.Connection.HasResults(runID));
            Assert.False(host.Connection.IsActive(runID));
            host.Connection.Open(runID);
            Assert.True(host.Connection.IsActive(runID));
            // Opening a run that is already active throws, but closing twice is accepted.
            Assert.Throws<Exception>(() => host.Connection.Open(runID));
            host.Connection.Close(runID);
            host.Connection.Close(runID);
            Assert.False(host.Connection.IsActive(runID));

            host.Connection.Open(runID);
            host.Connection.Deactivate(runID);
            Assert.False(host.Connection.IsActive(runID));
            Assert.False(host.Connection.HasResults(runID));
            Assert.False(File.Exists(SchedulerResultDataConnection.OutputFileName(host.DataSet, runID)));
        }

        [Fact]
        public void FileWithAWrongMagicNumberOrCutShortStaysClosed()
        {
            using SchedulerHost host = new SchedulerHost();
            host.Run(SchedulerHost.OptimizedRunID);
            host.Run(SchedulerHost.ManualRunID);
            string wrongMagicFileName = SchedulerResultDataConnection.OutputFileName(host.DataSet, SchedulerHost.OptimizedRunID);
            byte[] wrongMagic = File.ReadAllBytes(wrongMagicFileName);
            // Flipping the first byte breaks the magic number; the other file loses its last two
            // bytes.
            wrongMagic[0] ^= 0xFF;
            File.WriteAllBytes(wrongMagicFileName, wrongMagic);
            string cutFileName = SchedulerResultDataConnection.OutputFileName(host.DataSet, SchedulerHost.ManualRunID);
            byte[] cut = File.ReadAllBytes(cutFileName);
            File.WriteAllBytes(cutFileName, cut.Take(cut.Length - 2).ToArray());

            // Open does not throw on either damaged file, but neither run becomes active. The cut
            // file still counts as results because it exists.
            host.Connection.Open(SchedulerHost.OptimizedRunID);
            host.Connection.Open(SchedulerHost.ManualRunID);

            Assert.False(host.Connection.IsActive(SchedulerHost.OptimizedRunID));
            Assert.False(host.Connection.IsActive(SchedulerHost.ManualRunID));
            Assert.True(host.Connection.HasResults(SchedulerHost.ManualRunID));
        }

        [Fact]
        public void ResultFilesOfEveryRunAreListedOnce()
        {
            using SchedulerHost host = new SchedulerHost();
            host.Run(SchedulerHost.OptimizedRunID);
            host.Run(SchedulerHost.ManualRunID);

            string[] fileNames = host.Connection.ResultPathAndFileNamesFor(host.ProjectFileName);

            // Three connection IDs are listed, while the file listing holds the two written runs'
            // files, each once.
            Assert.Equal(new[] { 140, 141, 240 }, host.Connection.ResultConnectionIDs());
            Assert.Equal(
                new[] { "model_1_140.dsb", "model_1_141.dsb" }.Select(name => Path.Combine(host.Folder, name)),
                fileNames.OrderBy(name => name));
        }

        [Fact]
        public void CodedIdsCarryTheSolutionInTheLowByteAndTheCollectionAbove()
        {
            // The solution index takes the low byte and the collection index sits above it, so (5,
            // 3) gives 3 × 256 + 5 = 0x0305.
            int coded = SchedulerResultDataConnection.CodedInt32From(5, 3);

            Assert.Equal(0x0305, coded);
            Assert.Equal(5, SchedulerResultDataConnection.SolutionIndexFromCodedInt32(coded));
            Assert.Equal(3, SchedulerResultDataConnection.CollectionIndexFromCodedInt32(coded));
            // The largest collection index, 8388607 = 2^23 − 1, round-trips: shifted up 8 bits it
            // still fits in an int.
            Assert.Equal(8388607, SchedulerResultDataConnection.CollectionIndexFromCodedInt32(SchedulerResultDataConnection.CodedInt32From(255, 8388607)));
            // A solution index of 256 does not fit in a byte, and 8388608 is past the collection
            // range, so both throw ArgumentException.
            Assert.Throws<ArgumentException>(() => SchedulerResultDataConnection.CodedInt32From(256, 0));
            Assert.Throws<ArgumentException>(() => SchedulerResultDataConnection.CodedInt32From(0, 8388608));
        }
    }
}
