/*
 * Immutable outcome of one purchase attempt. MakeSuccess sets Completed with ErrorReason Unknown
 * and an empty message, and MakeFail sets Failed with 0 cents. Every result built in InAppPurchase
 * passes 0 cents, successes included.
 */
namespace leash.core.iap
{
	public class InAppPurchaseResult
	{
		public readonly InAppPurchaseProduct Product;

		public readonly PurchaseStatus Status;

		public readonly int TotalPurchaseCents;

		/// <summary>
		/// Holds Unknown on success as well, so check Status before reading it.
		/// </summary>
		public readonly PurchaseFailReason ErrorReason;

		public readonly string ErrorMessage;

		public InAppPurchaseResult(InAppPurchaseProduct product, PurchaseStatus status, int totalPurchaseCents, PurchaseFailReason errorReason, string errorMessage)
		{
			this.Product = product;
			this.Status = status;
			this.TotalPurchaseCents = totalPurchaseCents;
			this.ErrorReason = errorReason;
			this.ErrorMessage = errorMessage;
		}

		public static InAppPurchaseResult MakeSuccess(InAppPurchaseProduct product, int totalPurchaseCents)
		{
			return new InAppPurchaseResult(product, PurchaseStatus.Completed, totalPurchaseCents, PurchaseFailReason.Unknown, string.Empty);
		}

		public static InAppPurchaseResult MakeFail(InAppPurchaseProduct product, PurchaseFailReason reason, string message)
		{
			return new InAppPurchaseResult(product, PurchaseStatus.Failed, 0, reason, message);
		}
	}
}
