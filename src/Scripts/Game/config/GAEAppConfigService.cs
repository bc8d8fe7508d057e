using System;
using System.Collections;
using System.IO;
using UnityEngine;
using leash.core.config.model;
using leash.core.logging;
using leash.core.network;

namespace leash.core.config
{
	public class GAEAppConfigService : GAEBaseService<GAEAppConfigService, RemoteAppConfigDTO>
	{
		#region Constants

		public const String kFilename = "remoteconfig.json";
		private const String kAppConfigUrl = "/appconfig/{0}/{1}/entry";
		private const String kCdnUrl = "https://assets.example/cdn-pets-dev";
		private const String kEnvDefault = "dev";
		private const String kVersionDefault = "0.0.1";
		private const Single kHttpRequestTimeout = 5f;
		private const Int32 kRefreshIntervalSeconds = 5;
		private const Int32 kMaxRetries = 3;

		#endregion

		#region Members

		private Int32 m_Retries;
		private Boolean m_IsLoading;
		protected GAEHelper.Source m_CurrentSource = GAEHelper.Source.UNINITIALIZED;

		#endregion

		#region Singleton Init

		public GAEAppConfigService()
		{
		}

		protected override void InitSingleton()
		{
			base.InitSingleton();
			SetFilePath(GAEAppConfigService.kFilename);
		}

		#endregion

		#region Public API

		public String ComputedUrl
		{
			get
			{
				return GetConfigURL();
			}
		}

		public GAEHelper.Source CurrentSource
		{
			get
			{
				return m_CurrentSource;
			}
		}

		public override void LoadFromServer(String url = null)
		{
			if (m_IsLoading)
			{
				Log.Info("LoadFromServer", "There is already a call in progress.");
				return;
			}

			m_IsLoading = true;

			String serviceUrl = (url ?? GetConfigURL());
			if (!String.IsNullOrEmpty(serviceUrl))
			{
				Log.Info("LoadFromServer", "Start url: {0}", serviceUrl);

				HTTPRequest request = new HTTPRequest(serviceUrl);
				request.WithGetMethod().WithTimeout(kHttpRequestTimeout).WithCallback((response) =>
				{
					if (response.IsSuccess)
					{
						// Clear accumulated retries
						m_Retries = 0;

						Log.Info("LoadFromServer", "response SUCCESS, result: {0}", response.Result);

						RemoteAppConfigDTO appConfig = m_Serializer.Deserialize(response.Result, typeof(RemoteAppConfigDTO)) as RemoteAppConfigDTO;
						if (appConfig != null)
						{
							m_Model = appConfig;
							m_CurrentSource = GAEHelper.Source.SERVER;

							Samite.DispatchToMainThread(() =>
							{
								ZEventSystem.Raise (new AppConfigLoadedEvent (appConfig));
								ZEventSystem.Raise (new CatalogDownloadedEvent());
							});
						}
						else
						{
							Log.Error("LoadFromServer", "Unable to de-serialize response to RemoteAppConfigDTO.");
						}
					}
					else
					{
						Log.Warning("LoadFromServer", "response FAIL, error: {0}", response.Error);

						ZProcessor.Instance.StartCoroutine(Retry());
					}

					m_IsLoading = false;
				});

				// Fire and forget
				request.Send();
			}
			else
			{
				m_IsLoading = false;
				Log.Warning("LoadFromServer", "No definitions url was specified");
			}
		}

		public override void LoadFromFilesystem()
		{
			Log.Info("LoadFromFilesystem", "Start");

			String blob = File.ReadAllText(m_FilePath);
			if (!String.IsNullOrEmpty(blob))
			{
				Log.Info("LoadFromFilesystem", "response SUCCESS, result: {0}", blob);

				RemoteAppConfigDTO appConfig = m_Serializer.Deserialize(blob, typeof(RemoteAppConfigDTO)) as RemoteAppConfigDTO;
				if (appConfig != null)
				{
					m_Model = appConfig;
					m_CurrentSource = GAEHelper.Source.FILESYSTEM;

					Samite.DispatchToMainThread(() =>
					{
						ZEventSystem.Raise (new AppConfigLoadedEvent (appConfig));
						ZEventSystem.Raise (new CatalogDownloadedEvent());
					});
				}
			}
		}

		public override void LoadDefault()
		{
			String input = null;
#if UNITY_IPHONE || UNITY_ANDROID
			input = kFilename;
#else
            input = kFilename.Split (new [] { '.' })[0];
#endif

			Log.Info("LoadDefault", "Loading default file from: {0}", input);

			String blob = ConfigSettings.FileToString(input);
			RemoteAppConfigDTO appConfig = m_Serializer.Deserialize(blob, typeof(RemoteAppConfigDTO)) as RemoteAppConfigDTO;
			if (appConfig != null)
			{
				m_Model = appConfig;
				m_CurrentSource = GAEHelper.Source.DEFAULT;

				Samite.DispatchToMainThread(() =>
				{
					ZEventSystem.Raise (new AppConfigLoadedEvent (appConfig));
					ZEventSystem.Raise (new CatalogDownloadedEvent());
				});
			}
		}

		#endregion

		#region Private API

		public IEnumerator Retry()
		{
			m_Retries++;

			if (m_Retries <= kMaxRetries)
			{
				Log.Info ("Retry", "Next definitions refresh in {0} seconds. Attempt {1}", kRefreshIntervalSeconds, m_Retries);
				yield return new WaitForSeconds(kRefreshIntervalSeconds);

				LoadFromServer();
			}
			else
			{
				Log.Warning ("Retry", "Maximum retries reached for this session.");

				if (HasPersistedStateOnFilesystem)
				{
					LoadFromFilesystem();
				}
				else
				{
					LoadDefault();
				}

				m_Retries = 0;
			}
		}

		private String GetConfigURL()
		{
			String configVersion = GetClientVersion();
			String serverEnv = GetServerEnv();

			return String.Format(ConfigSettings.ConfigCdnUrl + kAppConfigUrl, serverEnv, configVersion);
		}

		private String GetServerEnv()
		{
			return (String.IsNullOrEmpty (ConfigSettings.ServerEnv) ? kEnvDefault : ConfigSettings.ServerEnv);
		}

		private String GetClientVersion()
		{
			return (String.IsNullOrEmpty (ConfigSettings.ConfigVersion) ? kVersionDefault : ConfigSettings.ConfigVersion);
		}

		#endregion
	}
}
