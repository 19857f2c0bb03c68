// Stand-in for the host's API (Soneta.Tools), written for this add-on; not the product.
using System.IO;

namespace Soneta.Tools
{
    public static class CoreTools
    {
        public static void StreamCopy(Stream from, Stream to) => from.CopyTo(to);
    }
}
