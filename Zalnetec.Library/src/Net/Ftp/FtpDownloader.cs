/*
 * Downloads single files and whole directory trees from an FTP server with FtpWebRequest, using
 * the credentials and the passive flag set on the instance. DownloadTree lists a remote directory
 * with NLST, calls itself for entries without a file extension, and passes every other entry to
 * Download. Download streams the file to a local path that the caller's filenameHandler chooses.
 * Progress messages go out through the Verbose base class, and Exists sends a SIZE request to tell
 * whether a remote path exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Zalnetec.Library.Net.Ftp;

public class FtpDownloader : Controllers.Verbose
{
	public string Username { get; set; }
	public string Password { get; set; }

	public bool UsePassive { get; set; }

	public FtpDownloader() : base( false )
	{ }

	public List<string> DownloadTree( string localDirectory, string remoteDirectory, Func<string, string> filenameHandler )
	{
		// Backslashes become forward slashes before the string is parsed as a Uri; an empty
		// directory then raises NotSupportedException.
		remoteDirectory = remoteDirectory.Replace( '\\', '/' );

		if( string.IsNullOrEmpty( remoteDirectory ) )
		{
			throw new NotSupportedException( "Es wurde kein Downloadverzeichnis angegeben" );
		}

		var downloads = new List<string>();


        try
        {
			var ftpRequest = (FtpWebRequest)WebRequest.Create( new Uri( remoteDirectory ) );
			ftpRequest.UseBinary = true;
			ftpRequest.Credentials = new NetworkCredential( Username, Password );
			ftpRequest.Method = "NLST";
			ftpRequest.Proxy = null;
			ftpRequest.KeepAlive = false;
			ftpRequest.UsePassive = UsePassive;
			var directoryContents = new List<string>();

			using (var fsr = ftpRequest.GetResponse())
			{
				using (var sr = new StreamReader( fsr.GetResponseStream() ))
				{
					string line = null;
					while( ( line = sr.ReadLine() ) != null )
					{
						// Each line of the listing is reduced to its last path segment.
						var fileName = Path.GetFileName( line );

						directoryContents.Add( fileName );
					}
				}
			}

			foreach( var content in directoryContents )
			{
				// An entry with no extension is treated as a folder. A local subfolder is created
				// for it and the tree below it is downloaded recursively.
				if( Path.GetExtension( content ) == "" )
				{
					var folder = Path.Combine( localDirectory, content );
					Directory.CreateDirectory( folder ); // Make a subfolder locally.
					// Backslashes that Path.Combine may insert are turned back into slashes at the
					// start of the recursive call.
					downloads.AddRange( DownloadTree( folder, Path.Combine( remoteDirectory, content ) + "/", filenameHandler ) );
				}
				else
				{
					Download( Path.Combine( remoteDirectory, content ), localDirectory, filenameHandler );
					// The returned list holds the remote paths of all downloaded files, with
					// forward slashes, including those from subfolders.
					downloads.Add( Path.Combine( remoteDirectory, content ).Replace( '\\', '/' ) );
				}
			}
		}
		catch (Exception)
        {
			throw;
        }
		
		return downloads;
	}

	public void Download( string fileToDownload, string downloadDirectory, Func<string, string> filenameHandler )
	{
		fileToDownload = fileToDownload.Replace( '\\', '/' );

		OnMessageAnnounced( "Downloading " + fileToDownload );

		var ftpRequest = (FtpWebRequest)WebRequest.Create( new Uri( fileToDownload ) );
		ftpRequest.Credentials = new NetworkCredential( Username, Password );
		ftpRequest.KeepAlive = false;
		ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile;
		ftpRequest.UseBinary = true;
		ftpRequest.Proxy = null;
		ftpRequest.UsePassive = UsePassive;

		var ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();

		Stream responseStream = ftpResponse.GetResponseStream();

		// filenameHandler receives the default target (download directory plus remote file name)
		// and returns the path that is actually written; that path's directory is created if it is
		// missing.
		string fileToSave = filenameHandler.Invoke( Path.Combine( downloadDirectory, Path.GetFileName( fileToDownload ) ) );

		if( !Directory.Exists( Path.GetDirectoryName( fileToSave ) ) )
		{
			Directory.CreateDirectory( Path.GetDirectoryName( fileToSave ) );
		}

		// Download / Save file
		var localFile = new FileStream( fileToSave, FileMode.Create );

		// Copies the response in 2048-byte chunks until Read returns 0, which marks the end of the
		// stream.
		int bufferSize = 2048;
		byte[] byteBuffer = new byte[bufferSize];

		int bytesRead = responseStream.Read( byteBuffer, 0, bufferSize );
		while( bytesRead > 0 )
		{
			localFile.Write( byteBuffer, 0, bytesRead );
			bytesRead = responseStream.Read( byteBuffer, 0, bufferSize );
		}

		localFile.Close();
		ftpResponse.Close();
	}

	public bool Exists(string path)
	{
		// This request keeps the default proxy, keep-alive and passive settings rather than the
		// ones used for downloads.
		var ftpRequest = (FtpWebRequest)WebRequest.Create( path );

		ftpRequest.Credentials = new NetworkCredential( Username, Password );
		ftpRequest.Method = "SIZE";

		try
		{
			using var response = (FtpWebResponse)ftpRequest.GetResponse();
		}
		catch( WebException ex )
		{
			// A 550 "file unavailable" reply means the path does not exist. Any other FTP error is
			// swallowed and the path is reported as existing.
			if( ( ( FtpWebResponse )ex.Response ).StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable )
			{
				return false;
			}
		}

		return true;
	}
}
