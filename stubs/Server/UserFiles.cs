// Stand-in for the game's server: "userfiles", files each user uploads, private or public.
using System;
using System.Linq;
using TorvaRa.Networking;
using TorvaRa.Networking.UserFiles;
using TorvaRa.Networking.UserIdentification;

namespace MinoLioServer
{
	public partial class MinoLioStandInServer
	{
		public const int MaxFilesPerUser = 20;

		void RegisterUserFiles()
		{
			On<MKRequestUserFilesUpload>( "userfiles", Upload );
			On<MKRequestUserFileDownload>( "userfiles", ( caller, body ) =>
			{
				var file = VisibleFile( caller, ResolveUser( body.fileOwnerIdentifier ), body.filename );
				return new MKUserFileDownloadResponse { base64Data = file.base64Data, uploadDate = file.uploadDate };
			} );
			On<MKRequestUserFilesList>( "userfiles", ( caller, body ) => new MKUserFileListResponse
			{
				files = ( body.fileOwnerIdentifiers ?? new MKIdentifier[ 0 ] ).SelectMany( owner =>
				{
					string ownerId = ResolveUser( owner );
					return State.files.Where( f => f.owner == ownerId && ( !f.isPrivate || f.owner == caller ) ).Select( f => new MKUserFileItem
					{
						name = f.name,
						size = f.size,
						uploadDate = f.uploadDate,
						owner = new MKIdentifier { type = owner.type, id = owner.id, userId = ownerId },
					} );
				} ).ToList(),
			} );
			On<MKRequestUserFilesDelete>( "userfiles", ( caller, body ) =>
			{
				if ( body.userId != Need( caller ) ) throw new ServerError( Errors.BAD_REQUEST_DATA, 403 );
				State.files.RemoveAll( f => f.owner == caller && body.filenames != null && body.filenames.Contains( f.name ) );
				return true;
			} );
		}

		object Upload( string caller, MKRequestUserFilesUpload body )
		{
			Need( caller );
			byte[] data;
			try { data = Convert.FromBase64String( body.base64Data ?? "" ); }
			catch ( FormatException ) { throw new ServerError( UserFilesErrors.FAILED_TO_UPLOAD ); }
			if ( data.Length == 0 || string.IsNullOrEmpty( body.fileName ) ) throw new ServerError( UserFilesErrors.FAILED_TO_UPLOAD );

			var file = State.files.FirstOrDefault( f => f.owner == caller && f.name == body.fileName );
			if ( file != null && body.uploadMode == UploadMode.ErrorIfExists ) throw new ServerError( UserFilesErrors.FILE_ALREADY_EXISTS );
			if ( file == null )
			{
				if ( State.files.Count( f => f.owner == caller ) >= MaxFilesPerUser ) throw new ServerError( UserFilesErrors.LIMIT_REACHED );
				State.files.Add( file = new FileRecord { owner = caller, name = body.fileName } );
			}
			file.base64Data = body.base64Data;
			file.size = data.Length;
			file.isPrivate = body.fileMode == FileAccessMode.Private;
			file.uploadDate = UtcNow();
			return true;
		}

		/// <summary>
		/// A private file is seen by its owner only; to anyone else it does not exist.
		/// </summary>
		FileRecord VisibleFile( string caller, string owner, string name )
		{
			var file = State.files.FirstOrDefault( f => owner != null && f.owner == owner && f.name == name );
			if ( file == null || ( file.isPrivate && file.owner != caller ) ) throw new ServerError( UserFilesErrors.FILE_NOT_FOUND, 404 );
			return file;
		}
	}
}
