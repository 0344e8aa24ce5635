/*
 * Entry held in GlobalData.tagsInfo. CustomJob2 pushes the tagname of each entry whose ispush is
 * true.
 */
namespace ExcelSync.Models
{
  public  class TagsInfo
    {
        public string endtime { get; set; }
  public bool ispush { get; set; }
  public string tagname { get; set; }
    }
}
