/*
 * Lists the product kinds, with None as the first value.
 */
namespace IisConfigurationTool.Models.Enums
{
    public enum ProductType
    {
        None,
        ZallaLio,
        RalveLia,
        BridaNix
    }
}
