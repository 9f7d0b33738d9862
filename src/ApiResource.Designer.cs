namespace Renrilix.Partners.Api
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to ApiResource.resx.
    /// </summary>
    internal class ApiResource
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager =>
            resourceManager ?? (resourceManager = new ResourceManager("Renrilix.Partners.Api.ApiResource", typeof(ApiResource).Assembly));

        internal static CultureInfo Culture { get; set; }

        internal static string RegisterOrder_Ошибка__Платеж_не_зарегитрирован_ =>
            ResourceManager.GetString("RegisterOrder_Ошибка__Платеж_не_зарегитрирован_", Culture);
    }
}
