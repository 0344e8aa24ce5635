/*
 * Describes one tag: its name, an end time kept as text, and a push flag.
 */
namespace ExcelSync.Models
{
    public class TagsInfo
    {
        public string endtime { get; set; }
        public bool ispush { get; set; }
        public string tagname { get; set; }
    }
}
