/*
 * Describes a tuner preset: an instrument with relative media paths and a list of strings, each
 * giving a target note number.
 */
namespace cymeNo.Models
{
    /// <summary>
    /// 调音器：一种乐器和它每根弦的音
    /// </summary>
    public class Tuner
    {
        public string Instrument { get; set; }  //乐器名称
        public string ImageUri { get; set; }    //乐器图片（相对路径）
        public string VideoUri { get; set; }    //调音视频（相对路径，可为空）
        /// <summary>
        /// The list is created up front, so an instrument with no strings yields an empty list
        /// rather than null.
        /// </summary>
        public List<TimeLabelInfo> TimeLabelInfos { get; set; } = new List<TimeLabelInfo>();   //各弦
    }

    /// <summary>
    /// 一根弦：标题、说明和音（与 PitchDSP 的音号相同，C4 = 48）
    /// </summary>
    public class TimeLabelInfo
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public int MidiNote { get; set; }
    }
}
