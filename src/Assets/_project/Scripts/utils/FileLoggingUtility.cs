using System;
using System.IO;
using System.Collections.Generic;
using leash.core.logging;
using leash.core.time;
using UnityEngine;

/// <summary>
/// This utility can help with writing detailed log information to the Dump or Error folders
/// while a runnning game is being verified against other output and the results being verified.
/// 
/// It could also be extended to write updated audits or full game information.
/// 
/// It is critical that the file extension be .txt as the device will not create a .txt/ .csv of any
/// other extension on dump.
/// 
/// This implementation is leveraging direct file IO for simplicity.
/// </summary>
public class FileLoggingUtility : Singleton<FileLoggingUtility>
{
    //=========================================================================
    // Private Members
    //=========================================================================
    Dictionary<string, FileLogEntry> m_FileLogEntries;

    /// <summary>
    /// Meant to log an update with a full time stamp.
    /// </summary>
    /// <param name="group">The log group to use. This will create a folder.</param>
    /// <param name="message">The message to place in the log.</param>
    public void Log(string group, string message)
    {
    }

    /// <summary>
    /// Creates and returns the path to the logging for the group.
    /// </summary>
    /// <param name="logGroup">Which log file that is to be targeted.</param>
    /// <returns>Returns the log file path for the logging group.</returns>
    private string GetLogGroupPath(string logGroup)
    {
        // Example: group "Audit" gives the persistent data path plus "/Audit", so each group
        // becomes one folder.
        string sLogPath = Application.persistentDataPath + "/" + logGroup;
        return sLogPath;
    }

    /// <summary>
    /// Returns the name of the log file to be used for the given group.
    /// Currently this means each running instance is a unique set of logs.
    /// </summary>
    /// <param name="logGroup">Which log file that is to be targeted.</param>
    /// <returns>Returns the name of the log file to be used for the given group.</returns>
    private string GetLogFileName(string logGroup)
    {
        // The leading slash lets this be appended straight to the group path. The time uses
        // underscores because colons are not allowed in file names on some platforms. With second
        // resolution, two calls in the same second give the same name.
        string sLogFileName = "/Log_" + logGroup + ( AppTime.Now.ToString( "-yyyy-MM-dd-HH_mm_ss" ) + ".txt" );
        return sLogFileName;
    }

    /// <summary>
    /// Ensures the log file path for the given log group exists.
    /// </summary>
    /// <param name="logGroup"></param>
    private void CreateDirectoryIfNecessary(string logGroup)
    {
        string sLogPath = GetLogGroupPath( logGroup );

        // Failures are only logged as a warning, so callers must cope with a folder that does not
        // exist.
        try
        {
            if ( Directory.Exists( sLogPath ) == false )
                Directory.CreateDirectory( sLogPath );
        }
        catch ( System.Exception e )
        {
            StaticLogEmitter.Warning( LogGroups.Util, "FileLoggingUtility", "CreateDirectoryIfNecessary", "Failed to create folder for logs: {0}\n{1}", sLogPath, e );
        }
    }

    /// <summary>
    /// Immutable pairing of a file path with whether its lines get time stamps.
    /// </summary>
    private class FileLogEntry
    {
        public string FilePath { get { return m_FilePath; } }

        public bool IncludeTimeStamps { get { return m_IncludeTimeStamps; } }

        private readonly string m_FilePath;
        private readonly bool m_IncludeTimeStamps;
        public FileLogEntry( string filePath, bool includeTimeStamps )
        {
            m_FilePath = filePath;
            m_IncludeTimeStamps = includeTimeStamps;
        }
    }
}
