/*
 * Groups ten operation interfaces behind one object, one read-only property per area. A caller
 * holding an IOperations reaches auth, container, database and the other operation sets through
 * it.
 */
using MobileClientLayer.Operations.Interfaces;

namespace MobileClientLayer.Operations.IOperations
{
    public interface IOperations
    {
        IAuthOperations AuthOperations { get; }
        IContainerOperations ContainerOperations { get; }
        IOptionOperations OptionOperations { get; }
        IOrganisationUnitOperations OrganisationUnitOperations { get; }
        ITagOperations TagOperations { get; }
        IDatabaseOperations DatabaseOperations { get; }
        IBindingOperations BindingOperations { get; }
        IRightOperations RightOperations { get; }
        ITemplateOperations TemplateOperations { get; }
        IPolicyOperations PolicyOperations { get; }
    }
}
