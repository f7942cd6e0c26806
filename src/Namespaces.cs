// The source files import these namespaces; nothing they use lives in them yet, so each is
// declared here so that the imports resolve.
namespace Calvetix.XB.Epma.Operation
{
}

namespace Calvetix.XB.Epma.Utility
{
}

namespace Calvetix.XB.Epma.Data.MAProps
{
}
