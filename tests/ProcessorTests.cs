/*
 * Unit checks on the payment processor and helper, with no running shop. The processor is built
 * with all eleven dependencies null, so the unsupported operations must answer without using any
 * service. The theory cases show GetPaymentStatus matching status texts in any case, choosing
 * Authorized only for a pending authorization, and falling back to Pending for unknown or null
 * text.
 */
using Nop.Core.Domain.Payments;
using Nop.Services.Payments;
using Xunit;

namespace Nop.Plugin.Payments.OgonePELVIVO.Tests
{
    public class ProcessorTests
    {
        [Fact]
        public void CaptureRefundVoidAndRecurringAnswerNotSupported()
        {
            var processor = new OgonePELVIVOPaymentProcessor(null, null, null, null, null, null, null, null, null, null, null);
            Assert.Equal(new[] { "Capture method not supported" }, processor.Capture(new CapturePaymentRequest()).Errors);
            Assert.Equal(new[] { "Refund method not supported" }, processor.Refund(new RefundPaymentRequest()).Errors);
            Assert.Equal(new[] { "Void method not supported" }, processor.Void(new VoidPaymentRequest()).Errors);
            Assert.Equal(new[] { "Recurring payment not supported" }, processor.ProcessRecurringPayment(new ProcessPaymentRequest()).Errors);
            Assert.Equal(new[] { "Recurring payment not supported" }, processor.CancelRecurringPayment(new CancelRecurringPaymentRequest()).Errors);
        }

        [Theory]
        [InlineData("Pending", "Authorization", PaymentStatus.Authorized)]
        [InlineData("pending", "echeck", PaymentStatus.Pending)]
        [InlineData("Completed", null, PaymentStatus.Paid)]
        [InlineData("EXPIRED", "", PaymentStatus.Voided)]
        [InlineData("reversed", "", PaymentStatus.Refunded)]
        [InlineData("unknown", "authorization", PaymentStatus.Pending)]
        [InlineData(null, null, PaymentStatus.Pending)]
        public void GetPaymentStatusMapsKnownTextsAndLeavesTheRestPending(string status, string reason, PaymentStatus expected)
        {
            Assert.Equal(expected, OgonePELVIVOHelper.GetPaymentStatus(status, reason));
        }
    }
}
