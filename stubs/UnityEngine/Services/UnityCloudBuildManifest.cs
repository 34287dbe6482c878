// Stand-in for Unity Cloud Build's build manifest: this is not a cloud build, so there is none.
public partial class UnityCloudBuildManifest
{
	public static UnityCloudBuildManifest Instance { get { return null; } }

	public string buildNumber;
}
