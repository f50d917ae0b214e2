// Stand-in for the DotNetNuke host: namespaces that the parts import but take no type from; each
// holds one empty internal type so that the imports resolve.
namespace DotNetNuke.Entities.Controllers { internal class NamespacePlaceholder { } }
namespace DotNetNuke.Security { internal class NamespacePlaceholder { } }
namespace DotNetNuke.UI.WebControls { internal class NamespacePlaceholder { } }
namespace DotNetNuke.UI.Utilities { internal class NamespacePlaceholder { } }
namespace DotNetNuke.UI.Modules { internal class NamespacePlaceholder { } }
namespace DotNetNuke.UI.Entities { internal class NamespacePlaceholder { } }
namespace DotNetNuke.Entities.Portals.Internal { internal class NamespacePlaceholder { } }
namespace DotNetNuke.Services.FileSystem { internal class NamespacePlaceholder { } }
namespace DotNetNuke.Services.EventQueue { internal class NamespacePlaceholder { } }
namespace DotNetNuke.Entities.Modules.Definitions { internal class NamespacePlaceholder { } }
namespace DotNetNuke.Entities.Modules.Actions { internal class NamespacePlaceholder { } }
