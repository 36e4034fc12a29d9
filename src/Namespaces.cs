// Namespaces the tool and pipe files import; the first commit declares nothing in them.
namespace Pipeliner.Magic { }
namespace Utility { }
namespace PiperCore { }
