/*
 * Guards page numbers: ValidatePageNo throws InvalidOperationException for zero and returns
 * without effect for every other uint value, so zero never passes as a page number.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// RTValidator.
    /// </summary>
    internal static class RTValidators
    {
        /// <summary>
        /// 验证是否为合法节点号。
        /// </summary>
        /// <param name="pageNo">节点号。</param>
        public static void ValidatePageNo(uint pageNo)
        {
            if (pageNo == 0)
            {
                throw new InvalidOperationException("DataPage's pageNo can't be zero!");
            }
        }
    }
}
