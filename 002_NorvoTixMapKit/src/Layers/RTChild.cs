/*
 * Splits an R-tree child node: ChooseSubtree makes two new empty child pages on the shared file
 * with its current data type and hands them to Split with the incoming record, returning Split's
 * result and nodes.
 */
namespace NorvoTix.MapKit.Layers
{
    internal class RTChild : RTNode
    {
        public RTChild(RTChildPage page): base(page)
        {
        }

        internal override bool ChooseSubtree(RTRecord rect, out RTNode[] nodes)
        {
            bool reval = false;
            RTFile file = FileSingleton.FileInstance();
            var dataType = FileSingleton.GetDataType();

            RTChildPage page1 = new RTChildPage(file, dataType);
            RTChild child1 = new RTChild(page1);
            RTChildPage page2 = new RTChildPage(file, dataType);
            RTChild child2 = new RTChild(page2);
            RTChild[] tmp = new RTChild[2] { child1, child2 };

            reval = Split(rect, tmp, out nodes);
            return reval;
        }


    }
}
