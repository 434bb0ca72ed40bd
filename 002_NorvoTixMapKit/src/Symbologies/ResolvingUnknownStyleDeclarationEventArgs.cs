/*
 * Read-only event data holding a declaration name, a declaration term and the GeneralStyle they
 * relate to; all three are set once in the constructor and exposed through getters only.
 */
namespace NorvoTix.MapKit.Symbologies
{
    public class ResolvingUnknownStyleDeclarationEventArgs : System.EventArgs
    {
        private readonly string declarationName;
        private readonly string declarationTerm;
        private readonly GeneralStyle style;

        public ResolvingUnknownStyleDeclarationEventArgs(string declarationName, string declarationTerm, GeneralStyle style)
        {
            this.declarationName = declarationName;
            this.declarationTerm = declarationTerm;
            // The style is stored by reference, so a handler can change its properties.
            this.style = style;
        }

        public string DeclarationName
        {
            get
            {
                return declarationName;
            }
        }

        public string DeclarationTerm
        {
            get
            {
                return declarationTerm;
            }
        }

        public GeneralStyle Style
        {
            get
            {
                return style;
            }
        }
    }
}
