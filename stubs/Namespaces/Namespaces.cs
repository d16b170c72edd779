// Stand-in for namespaces that the game's files name only in `using` lines, with nothing used from
// them. A namespace exists only with a type in it, so each holds one internal placeholder type.

namespace solmetoTool
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace ProduceTool
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace ThinkingSimple.Json
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace com.ValmeTor
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace com.ValmeTor.App
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace com.ValmeTor.Data
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace TLKTime
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace AP
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace com.telrovan.net
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace com.telrovan.iosGameCenter
{
	internal static class NamespacePlaceholder
	{
	}
}
