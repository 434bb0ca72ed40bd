/*
 * Buffer modes zero to three; JBUF_PASS_THRU is zero and the default.
 */
namespace NorvoTix.MapKit.Layers
{
    enum J_BUF_MODE
    {
        JBUF_PASS_THRU = 0,
        /* Compressor modes: */
        JBUF_SAVE_SOURCE = 1,
        JBUF_CRANK_DEST = 2,
        JBUF_SAVE_AND_PASS = 3
    }
}
