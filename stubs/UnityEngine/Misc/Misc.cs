// Stand-in for the Unity engine's video player, grid component and the modules the game only imports: no registry serves Unity.
namespace UnityEngine.Video
{
	/// <summary>Plays nothing: stays unprepared and stopped unless the host sets these.</summary>
	public partial class VideoPlayer : Behaviour
	{
		public bool isPrepared { get; set; }
		public bool isPlaying { get; set; }
	}
}

namespace UnityEngine
{
	public partial class GridLayout : Behaviour
	{
	}
}

// Namespaces the game names only in using lines: one internal placeholder each, so the namespace exists.
namespace UnityEngine.Analytics { internal class NamespacePlaceholder { } }
namespace UnityEngine.Profiling { internal class NamespacePlaceholder { } }
namespace UnityEngine.Assertions { internal class NamespacePlaceholder { } }
namespace UnityEngine.Assertions.Must { internal class NamespacePlaceholder { } }
namespace UnityEngine.Rendering { internal class NamespacePlaceholder { } }
