// Stand-in for nopCommerce's Nop.Core.NopException.
namespace Nop.Core;

public class NopException : Exception
{
    public NopException(string message) : base(message)
    {
    }
}
