// Stand-in for nopCommerce's Nop.Core.Domain.Payments types used by the plug-in.
namespace Nop.Core.Domain.Payments;

public enum PaymentStatus
{
    Paid = 10,
    Pending = 20,
    Refunded = 30,
    Voided = 40
}
