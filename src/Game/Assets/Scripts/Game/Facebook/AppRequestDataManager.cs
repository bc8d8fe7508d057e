/*
 * Plugs app request encoding into the Facebook manager. On initialize it registers itself as that
 * manager's deserializer, and it forwards both encoding and decoding to one
 * AppRequestEncodingRenrobex value.
 */
using System;
using System.Collections;

using leash.core.facebook;
using leash.core.subsystems;

namespace leash.game.facebook
{
	public class AppRequestDataManager :
		IAppRequestDeserializer,
		ISubsystem,
		IAppRequestDataManager
	{
		public AppRequestDataManager()
		{
		}

		/// <summary>
		/// Declares IFacebookManager as a dependency, which Initialize then fetches from the
		/// container.
		/// </summary>
		public Type[] GetDependencies()
		{
			return new Type[] { typeof(IFacebookManager) };
		}

		public IEnumerator Initialize(SubsystemContainer container)
		{
			IFacebookManager facebook = container.Get<IFacebookManager>();
			facebook.SetAppRequestDeserializer(this);
			yield return InitializeResult.Success;
		}

		public void Shutdown()
		{
		}

		public string MakeDataString(LeashAppRequestData request)
		{
			return m_EncodingRenrobex.MakeDataString(request);
		}

		public DeserializeResult Deserialize(string raw, out IAppRequestData deserialized)
		{
			return m_EncodingRenrobex.Deserialize(raw, out deserialized);
		}

		/// <summary>
		/// The struct has no fields, so its default value is all the forwarding calls need.
		/// </summary>
		private readonly AppRequestEncodingRenrobex m_EncodingRenrobex = default(AppRequestEncodingRenrobex);
	}
}
