/*
 * Disposable view of one transaction, giving its error, id, receipt, price, SKU and extra info
 * dictionary.
 */
using System;
using System.Collections.Generic;

namespace leash.core.iap
{
	public interface INimbleTransaction : IDisposable
	{
		NimbleBridge_Error GetError();

		string GetTransactionId();

		string GetReceipt();

		float GetPriceDecimal();

		string GetItemSku();

		Dictionary<string, object> GetAdditionalInfoDictionary();
	}
}
