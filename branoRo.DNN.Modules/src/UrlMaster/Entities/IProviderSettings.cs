/*
 * Contract for a settings control: it exposes the control and its resource file, and loads or
 * saves a provider's settings for PortalId.
 */
namespace branoRo.DNN.Modules.UrlMaster.Entities
{
    using System.Web.UI;

    public interface IProviderSettings
    {
        Control Control { get; }
        string ControlPath { get; }
        string ControlName { get; }
        string LocalResourceFile { get; }

        int PortalId { get; set; }

        void LoadSettings(ModuleFriendlyUrlProvider provider);
        void UpdateSettings(ModuleFriendlyUrlProvider provider);
    }
}
