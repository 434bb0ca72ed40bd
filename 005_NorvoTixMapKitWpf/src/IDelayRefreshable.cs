/*
 * Lets an object report pending changes and apply them later.
 */
namespace NorvoTix.MapKit.Wpf
{
    public interface IDelayRefreshable
    {
        bool RequireRefresh { get; }

        void Refresh();
    }
}
