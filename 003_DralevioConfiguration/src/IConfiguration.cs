/*
 * Contract for one configuration whose elements are addressed by symbolic path. Elements can be
 * declared with a type, then added, set, read back as a reference type and removed. Reload and
 * Write move content between the configuration and its attached Source.
 */
namespace Dralevio.Configuration
{
    public interface IConfiguration
    {
        IConfigurationSource Source {get; set;}
        void    AddElement(string as_SymbPath, object ak_Element);
        void    AddElementDeclaration(string as_SymbPath, System.Type ak_ElementType);
        T       GetElement<T>(string as_SymbPath) where T : class;
        void    Reload();
        void    RemoveElement(string as_SymbPath);
        void    RemoveElementDeclaration(string as_SymbPath);
        void    SetElement(string as_SymbPath, object ak_Element);
        void    Write();
    }
}
