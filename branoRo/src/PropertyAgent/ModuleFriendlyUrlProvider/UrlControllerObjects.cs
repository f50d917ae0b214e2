namespace branoRo.PropertyAgent.ModuleFriendlyUrlProvider
{
    using DotNetNuke.Common;
    using DotNetNuke.Data;
    using DotNetNuke.Entities.Host;
    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Entities.Portals.Internal;
    using DotNetNuke.Entities.Tabs;
    using DotNetNuke.Services.Exceptions;
    using DotNetNuke.Services.Log.EventLog;
    using branoRo.PropertyAgent.ModuleFriendlyUrlProvider.Entities;
    using DotNetNuke.Security;

    #region UrlController
    internal partial class UrlController
    {
    }
    #endregion
}
