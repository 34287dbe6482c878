// Stand-ins for third-party namespaces the game imports but uses nothing from: a namespace exists only with a type in it.

namespace Spine
{
	internal partial class Placeholder
	{
	}
}

namespace Spine.Unity
{
	internal partial class Placeholder
	{
	}
}

namespace DarkTonic.MasterAudio
{
	internal partial class Placeholder
	{
	}
}

namespace PaintIn3D
{
	internal partial class Placeholder
	{
	}
}

namespace EnhancedUI
{
	internal partial class Placeholder
	{
	}
}

namespace EnhancedUI.EnhancedScroller
{
	internal partial class Placeholder
	{
	}
}

namespace EZCameraShake
{
	internal partial class Placeholder
	{
	}
}

namespace AWSSDK.Examples
{
	internal partial class Placeholder
	{
	}
}
