/*
 * Declares an internal static Initialize method whose body is empty.
 */
namespace NorvoTix.MapKit.WinForms.Properties {
    internal class ModuleInitializer {
        private static bool initialized;

        internal static void Initialize() {
        }
    }
}
