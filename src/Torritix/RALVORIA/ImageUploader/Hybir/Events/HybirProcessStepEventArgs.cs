using System;

namespace Torritix.RALVORIA.ImageUploader.Hybir.Events
{
    public class HybirProcessStepEventArgs : EventArgs
    {
        public HybirProcessStepEventArgs(TransferProcessStep step, uint currentBlock, uint totalBlocks, uint scanBlock, uint analyzeBlock)
        {
            Step = step;
            CurrentBlock = currentBlock;
            TotalBlocks = totalBlocks;
            ScanBlock = scanBlock;
            AnalyzeBlock = analyzeBlock;
        }

        public TransferProcessStep Step { get; private set; }

        /// <summary>
        /// Blocks uploaded so far.
        /// </summary>
        public uint CurrentBlock { get; private set; }

        /// <summary>
        /// Blocks to upload.
        /// </summary>
        public uint TotalBlocks { get; private set; }

        /// <summary>
        /// Files scanned.
        /// </summary>
        public uint ScanBlock { get; private set; }

        /// <summary>
        /// Files analyzed; 0 while the scan is still counting.
        /// </summary>
        public uint AnalyzeBlock { get; private set; }
    }
}
