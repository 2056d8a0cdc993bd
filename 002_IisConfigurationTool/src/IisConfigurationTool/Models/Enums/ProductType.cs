namespace IisConfigurationTool.Models.Enums
{
    public enum ProductType
    {
        None,
        SmarterMail,
        SmarterTrack,
        SmarterStats
    }
}
