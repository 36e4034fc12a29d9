// Namespaces that the pipe, platform and paint tools and PipeSyncer import; nothing is declared in them, so they are
// declared empty here for those usings to resolve.
namespace Pipeliner.Magic { }
namespace Utility { }
namespace PiperCore { }
