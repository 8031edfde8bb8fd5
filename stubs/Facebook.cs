// Stand-in for the Facebook Developer Toolkit, which no package registry serves: only the names
// that FBSession uses, so that it compiles. It reaches no Facebook service.
namespace Facebook.Rest
{
    public class Api
    {
    }
}

namespace Facebook.Schema
{
    public class album
    {
    }
}

namespace Facebook.Session
{
    public class DesktopSession
    {
    }
}

namespace Facebook.Utility
{
}
