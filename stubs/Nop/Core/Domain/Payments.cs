// Stand-in for nopCommerce's Nop.Core.Domain.Payments types used by the plug-in.
namespace Nop.Core.Domain.Payments;

public enum PaymentStatus
{
    Pending = 10,
    Paid = 30,
    Refunded = 40,
    Voided = 50
}
