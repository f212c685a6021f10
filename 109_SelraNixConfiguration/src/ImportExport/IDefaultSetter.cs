/*
 * Internal interface for types that reset their fields to defaults.
 */
namespace SelraNix.Configuration.ImportExport
{
    interface IDefaultSetter
    {
        void SetDefaultValue();
    }
}
