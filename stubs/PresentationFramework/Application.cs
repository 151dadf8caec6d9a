// A plain stand-in for WPF's PresentationFramework assembly, which Mono does not have. Mono will not
// compile a method that names a type from an assembly it can't load, so this assembly lets the
// library's XML resolvers run for plain files. It holds only what the library calls. There are no
// WPF resources here, so every resource is one that can't be found.
using System.IO;
using System.Windows.Resources;

namespace System.Windows
{
    public class Application
    {
        /// <summary>
        /// Throws an IOException that names the URI, as WPF does for a resource it can't find.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            throw new IOException(string.Format("Cannot locate resource '{0}'.", uriResource));
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public Stream Stream { get; }
    }
}
