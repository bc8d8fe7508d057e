using System;
using System.IO;
using leash.core.logging;

/// <summary>
/// File helpers that note a failed write in StorageWriteError instead of throwing.
/// </summary>
public static class FileUtils
{
	private const int kCopyBufferSize = 81920;

	private static readonly LogEmitter s_Log = new LogEmitter( LogGroups.Util, "FileUtils" );

	/// <summary>
	/// True after a write failed, until one succeeds again.
	/// </summary>
	public static bool StorageWriteError { get; private set; }

	/// <summary>
	/// Marks a file not to be backed up to the cloud. Only iOS has such a mark; Android backs up by rules
	/// of the application manifest, so there is nothing to do for a file here.
	/// </summary>
	public static void ExcludeFromBackup( string path )
	{
	}

	public static bool SaveFile( string path, string content )
	{
		return Write( path, () => File.WriteAllText( path, content ) );
	}

	public static bool SaveFile( string path, byte[] content )
	{
		return Write( path, () => File.WriteAllBytes( path, content ) );
	}

	/// <summary>
	/// The file's bytes, or null when it cannot be read.
	/// </summary>
	public static byte[] ReadFileBytes( string path )
	{
		try
		{
			if ( File.Exists( path ) )
			{
				return File.ReadAllBytes( path );
			}
		}
		catch ( Exception e )
		{
			s_Log.Warning( "ReadFileBytes", "Cannot read {0}: {1}", path, e.Message );
		}
		return null;
	}

	/// <summary>
	/// Creates the folder and its parents; true when it exists afterwards.
	/// </summary>
	public static bool CreatePath( string path )
	{
		return Write( path, () => Directory.CreateDirectory( path ) );
	}

	/// <summary>
	/// Deletes the files and folders inside the folder, keeping the folder.
	/// </summary>
	public static void ClearFolder( string path )
	{
		if ( !Directory.Exists( path ) )
		{
			return;
		}

		DirectoryInfo folder = new DirectoryInfo( path );
		foreach ( FileInfo file in folder.GetFiles() )
		{
			try
			{
				file.Delete();
			}
			catch ( Exception e )
			{
				s_Log.Warning( "ClearFolder", "Cannot delete {0}: {1}", file.FullName, e.Message );
			}
		}
		foreach ( DirectoryInfo subFolder in folder.GetDirectories() )
		{
			try
			{
				subFolder.Delete( true );
			}
			catch ( Exception e )
			{
				s_Log.Warning( "ClearFolder", "Cannot delete {0}: {1}", subFolder.FullName, e.Message );
			}
		}
	}

	/// <summary>
	/// Copies the rest of one stream into another.
	/// </summary>
	public static void CopyTo( Stream source, Stream destination )
	{
		byte[] buffer = new byte[kCopyBufferSize];
		int read;
		while ( ( read = source.Read( buffer, 0, buffer.Length ) ) > 0 )
		{
			destination.Write( buffer, 0, read );
		}
	}

	private static bool Write( string path, Action write )
	{
		try
		{
			write();
			StorageWriteError = false;
			return true;
		}
		catch ( Exception e )
		{
			if ( e is IOException || e is UnauthorizedAccessException )
			{
				StorageWriteError = true;
				s_Log.Error( "Write", "Cannot write {0}: {1}", path, e.Message );
				return false;
			}
			throw;
		}
	}
}
