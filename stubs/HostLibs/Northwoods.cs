// Stand-in for the third-party diagram library's object and view types: they appear only in interface signatures.

namespace Northwoods.Go
{
    public class GoObject { }
    public class GoView { }
}
