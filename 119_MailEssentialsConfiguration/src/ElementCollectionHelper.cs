/*
 * Declares a class with no fields, methods or properties.
 */
namespace MailEssentials.Configuration
{
    public class ElementCollectionHelper
    {
    }
}
