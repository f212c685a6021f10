/*
 * Enum choosing whether attachment rules check extension, signature, or both.
 */
namespace SelraNix.Configuration
{
    #region enum
    public enum AttachmentRuleCheckType
    {
        ExtensionAndSignature,
        ExtensionOnly,
        SignatureOnly
    }
    #endregion
}
