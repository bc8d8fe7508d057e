/*
 * Provides the shared state and persistence for config services that hold a model of type DTO,
 * such as GAEAppConfigService. A subclass sets the file name and fills m_Model through its own
 * load overrides. This class can then write that model as JSON to a file under the persistent data
 * path, report whether that file exists, or delete it. The three load methods are empty here.
 */
using System;
using System.IO;
using leash.core.config.model;
using leash.core.logging;
using leash.core.network;

namespace leash.core.config
{
	public abstract class GAEBaseService<T, DTO>: Singleton<T>, IGAEService<DTO> where T : GAEBaseService<T, DTO>, new()
	{
		#region Constants

		private LogEmitter m_LogEmitter = new LogEmitter(LogGroups.Service, "GAEBaseService");

		#endregion

		#region Protected Member Fields

		protected ZEventBank m_EventBank;
		protected DTO m_Model;
		protected String m_FilePath;
		protected Single m_HttpRequestTimeout = 5f;
		protected JSONSerializer m_Serializer = new JSONSerializer();
		/// <summary>
		/// Locks SaveStateToFilesystem so that two saves never serialize and write the same file at
		/// once.
		/// </summary>
		protected Object m_Flock = new Object();

		#endregion

		protected LogEmitter Log
		{
			get
			{
				return m_LogEmitter;
			}
		}

		public Boolean HasPersistedStateOnFilesystem
		{
			get
			{
				return File.Exists(m_FilePath);
			}
		}

		public DTO Model
		{
			get
			{
				return m_Model;
			}
		}

		public virtual void LoadFromServer(String url = null)
		{
		}

		public virtual void LoadFromFilesystem()
		{
		}

		public virtual void LoadDefault()
		{
		}

		public virtual void SaveStateToFilesystem()
		{
			lock (m_Flock)
			{
				String dtoContent = m_Serializer.Serialize(m_Model, true);
				Boolean result = FileUtils.SaveFile (m_FilePath, dtoContent);
				if (!result)
				{
					Log.Error("SaveStateToFilesystem", "Unable to save dto locally.");
				}
			}
		}

		public void ClearCache()
		{
			if (!String.IsNullOrEmpty(m_FilePath) &&
				File.Exists(m_FilePath))
			{
				Log.Warning("ClearCache", "Clearing local file system: {0}", m_FilePath);
				File.Delete(m_FilePath);
			}
		}

		/// <summary>
		/// The file path must be set before SaveStateToFilesystem or HasPersistedStateOnFilesystem
		/// is used, since both read m_FilePath.
		/// </summary>
		protected void SetFilePath(String fileName)
		{
			m_FilePath = Path.Combine(Samite.PersistentDataPath, fileName);
		}
	}
}
