/*
 * Callback delegate that receives a notification name and its user data dictionary.
 */
using System.Collections.Generic;

namespace leash.core.iap
{
	public delegate void NimbleCallback (string name, Dictionary<string, object> userData);
}
