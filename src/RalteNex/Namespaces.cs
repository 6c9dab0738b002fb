// Parts of the framework that game files import but take nothing from yet. Their types are written where a
// caller needs one.
namespace RalteNex.CommonControls
{
}

namespace RalteNex.Data
{
}

namespace RalteNex.Net
{
}

namespace RalteNex.Snippets
{
}

namespace RalteNex.Tools
{
}

namespace RalteNex.Utils
{
}

namespace RalteNex.Wrapped
{
}
