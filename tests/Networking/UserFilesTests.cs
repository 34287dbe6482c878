/*
 * Tests MKUserFiles upload, listing, download, privacy and deletion against the test server.
 * Upload and List wrap the callback API and block with Run until the callback has fired.
 */
using System.Collections.Generic;
using TorvaRa.Networking.UserFiles;
using TorvaRa.Networking.UserIdentification;
using Xunit;

namespace Tests.Networking;

public class UserFilesTests : NetworkingTest
{
	public UserFilesTests(ServerFixture fixture) : base(fixture) { }

	static bool Upload(byte[] data, string name, UploadMode mode, bool isPrivate)
	{
		bool? ok = null;
		MKUserFiles.UploadData(data, name, mode, isPrivate, s => ok = s);
		// After this passes, ok holds a value, so ok.Value below cannot throw.
		Assert.True(Run(() => ok != null));
		return ok.Value;
	}

	static List<MKUserFileItem> List(MKIdentifier owner)
	{
		List<MKUserFileItem> files = null;
		// A separate flag is needed because a null file list could not show whether the callback
		// has run.
		bool done = false;
		MKUserFiles.GetUserFiles(owner, f => { files = f; done = true; });
		Assert.True(Run(() => done));
		return files;
	}

	[Fact]
	public void UploadListDownloadAndDelete()
	{
		string me = NewUser();
		SignIn(me);
		var mine = MKUserID.CurrentUserIdentifier;
		byte[] data = { 1, 2, 3, 4 };
		Assert.True(Upload(data, "save_1", UploadMode.ReplaceExisting, true));
		// Fails because "save_1" was uploaded just above.
		Assert.False(Upload(data, "save_1", UploadMode.ErrorIfExists, true));

		var files = List(mine);
		Assert.Equal("save_1", Assert.Single(files).name);
		Assert.Equal(4, files[0].size);
		Assert.Equal(me, files[0].owner.userId);

		byte[] got = null;
		// Here the return is not -1 and got arrives later, so Run has to wait.
		Assert.NotEqual(-1, MKUserFiles.DownloadData(files[0], d => got = d));
		Assert.True(Run(() => got != null));
		Assert.Equal(data, got);

		// The same upload again comes from the disk cache, with no request.
		got = null;
		// A return of -1 comes with the callback already run, so got is checked without waiting.
		Assert.Equal(-1, MKUserFiles.DownloadData(files[0], d => got = d));
		Assert.Equal(data, got);

		// A private file is hidden from everyone else.
		SignIn(NewUser());
		Assert.Empty(List(mine));
		bool done = false;
		// A download by owner and name still calls back for another user, but with null data.
		MKUserFiles.DownloadData(mine, "save_1", d => { got = d; done = true; });
		Assert.True(Run(() => done));
		Assert.Null(got);

		// Signing back in as the owner is needed before the file can be deleted.
		SignIn(me);
		bool? deleted = null;
		MKUserFiles.DeleteUserFile(files[0], s => deleted = s);
		Assert.True(Run(() => deleted != null) && deleted.Value);
		Assert.Empty(List(mine));
	}
}
