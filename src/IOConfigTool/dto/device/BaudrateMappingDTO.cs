/*
 * Pairs a parameter ID and a stated length with one BaudrateInfo record.
 */
namespace IOConfigTool.dto.device
{
    public class BaudrateMappingDTO
    {
        public int ParamID {  get; set;}

        public int BaudrateInfoLen {  get;set; }

        public BaudrateInfo BaudrateInfo {  get; set; }

    }

    
}
