// Stand-in for the Parse SDK: the game only declares a field of this type.
namespace Parse
{
	public partial class ParseInstallation
	{
	}
}
