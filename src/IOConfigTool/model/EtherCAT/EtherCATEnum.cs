/*
 * Declares an empty class with no members or constants.
 */
namespace IOConfigTool.model.EtherCAT
{
    public class EtherCATEnum
    {
    }

}
