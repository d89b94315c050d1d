/*
 * Carries one numberSystem string, which a new instance sets to "Decimal" instead of null.
 */
using System;

namespace IOConfigTool.model
{
    /// <summary>
    /// 数制转换的类
    /// </summary>
    public class NumberConvertType
    {
        public string numberSystem { get; set; }
        public NumberConvertType()
        {
            numberSystem = "Decimal";
        }
    }
}
