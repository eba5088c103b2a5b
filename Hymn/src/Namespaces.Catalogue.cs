// Namespaces that only CatalogueView's `using` lines name; nothing is used from them.
namespace Hymn.Player { }
namespace Hymn.Implementations.Player { }
namespace Hymn.PowerPoint { }
namespace Hymn.Interfaces { }
namespace Hymn.Events { }
namespace HymnWPF.Representation { }
namespace Hymn.Controls.Visual.Representation.Common { }
