// Namespaces that files import although nothing of theirs is used there.

namespace Stores { }

namespace Stores.Widgets { }

namespace Components.Extensions { }

namespace Renbevan.MenuSystem { }
