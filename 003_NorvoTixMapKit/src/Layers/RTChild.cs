/*
 * An R-tree node type whose split creates two new child pages in the same file, with the same
 * index data type as this node's page, then passes them with insertRec to SplitNodeByType, which
 * divides the records and fills nodeList.
 */
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    internal class RTChild : RTNode
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTChild(RTChildPage page)
            : base(page)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool SplitNode(RTRecord insertRec, out RTNode[] nodeList)
        {
            RTFile rtFileLocal = dataPage.GetRtreeFile();
            RtreeIndexDataType dataType = dataPage.GetFileType();
            RTChild c1 = new RTChild(new RTChildPage(rtFileLocal, dataType));
            RTChild c2 = new RTChild(new RTChildPage(rtFileLocal, dataType));
            RTChild[] childList = new RTChild[] { c1, c2 };
            return SplitNodeByType(insertRec, childList, out nodeList);
        }
    }
}
