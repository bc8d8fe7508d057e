/*
 * Adapts a bridge MTX transaction to INimbleTransaction. Every getter forwards to the wrapped
 * object, and Dispose disposes it. NimbleSubsystem builds one of these around the transaction the
 * bridge passes to each callback.
 */
using System;
using System.Collections.Generic;

namespace leash.core.iap.nimble
{
	public class NimbleTransaction : INimbleTransaction, IDisposable
	{
		private readonly NimbleBridge_MTXTransaction m_Backing;

		public NimbleTransaction(NimbleBridge_MTXTransaction backing)
		{
			m_Backing = backing;
		}

		public void Dispose()
		{
			m_Backing.Dispose();
		}

		public NimbleBridge_Error GetError()
		{
			return m_Backing.GetError();
		}

		public string GetTransactionId()
		{
			return m_Backing.GetTransactionId();
		}

		public string GetReceipt()
		{
			return m_Backing.GetReceipt();
		}

		public float GetPriceDecimal()
		{
			return m_Backing.GetPriceDecimal();
		}

		public string GetItemSku()
		{
			return m_Backing.GetItemSku();
		}

		public Dictionary<string, object> GetAdditionalInfoDictionary()
		{
			return m_Backing.GetAdditionalInfoDictionary();
		}
	}
}
