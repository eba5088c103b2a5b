// Namespaces that only `using` lines name; nothing is used from them.
namespace Hymn.ServiceEngine.Models { }
namespace Hymn.Services { }
namespace Hymn.Core { }
namespace Hymn.ApiControllers { }
namespace Hymn.XamarinPlugin { }
