/*
 * Holds one progress bar position (maximum, current value and step), set in the constructor and
 * read-only afterwards.
 */
namespace FileTransfer
{
    /// <summary>
    /// 进度条位置信息
    /// </summary>
    public class ProcessinfoEx
    {
        public ProcessinfoEx(int vMaxValue, int vValue, int vStep)
        {
            MaxValue = vMaxValue;
            Value = vValue;
            Step = vStep;
        }

        public int MaxValue { get; private set; }

        public int Value { get; private set; }

        public int Step { get; private set; }
    }
}
