/*
 * Maps a gateway status and pending reason to a PaymentStatus, ignoring case, with null inputs
 * read as empty. For example, ("Pending", "Authorization") gives Authorized, ("PENDING", null)
 * gives Pending, and ("Refunded", anything) gives Refunded.
 */
using Nop.Core.Domain.Payments;

namespace Nop.Plugin.Payments.OgonePELVIVO
{
    public class OgonePELVIVOHelper
    {
        public static PaymentStatus GetPaymentStatus(string paymentStatus, string pendingReason)
        {
            // Pending is both the default and the result for any unlisted status.
            var result = PaymentStatus.Pending;

            if (paymentStatus == null)
                paymentStatus = string.Empty;

            if (pendingReason == null)
                pendingReason = string.Empty;

            switch (paymentStatus.ToLowerInvariant())
            {
                case "pending":
                    // The pending reason is consulted only here; for every other status it is
                    // ignored.
                    switch (pendingReason.ToLowerInvariant())
                    {
                        case "authorization":
                            result = PaymentStatus.Authorized;
                            break;

                        default:
                            result = PaymentStatus.Pending;
                            break;
                    }
                    break;

                case "processed":
                case "completed":
                case "canceled_reversal":
                    result = PaymentStatus.Paid;
                    break;

                case "denied":
                case "expired":
                case "failed":
                case "voided":
                    result = PaymentStatus.Voided;
                    break;

                case "refunded":
                case "reversed":
                    result = PaymentStatus.Refunded;
                    break;

                // An unknown or empty status falls through and keeps the initial Pending.
                default:
                    break;
            }

            return result;
        }
    }
}
