// The shared branoRo.DNN.Common namespaces that the Catalook provider imports; it takes no type
// from them, so each holds one empty internal type so that the imports resolve.
namespace branoRo.DNN.Common
{
	internal class NamespacePlaceholder
	{
	}
}

namespace branoRo.DNN.Common.Caching
{
	internal class NamespacePlaceholder
	{
	}
}
