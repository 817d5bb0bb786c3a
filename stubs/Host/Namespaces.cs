// Stand-in for the host framework: namespaces that the plug-in imports and from which it uses nothing.
// A namespace exists in an assembly only through a type, so each holds an internal marker.
namespace TELTATRO.CoreKit.IoC { static class Marker { } }
namespace TELTATRO.CoreKit.Console { static class Marker { } }
namespace TELTATRO.CoreKit.Logging { static class Marker { } }
namespace TELTATRO.CoreKit.ConsoleLogger { static class Marker { } }
namespace TELTATRO.CoreKit.FileSystem { static class Marker { } }
namespace TELTATRO.CoreKit.UA { static class Marker { } }
namespace TELTATRO.AppKit.AdvSplitter { static class Marker { } }
namespace TELTATRO.HtmlKit.Nodes { static class Marker { } }
namespace TELTATRO.CatapultProjectKit.IO { static class Marker { } }
namespace TELTATRO.CatapultProjectKit.Upgrade { static class Marker { } }
namespace TELTATRO.SharePointKit { static class Marker { } }
