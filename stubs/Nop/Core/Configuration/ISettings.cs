// Stand-in for nopCommerce's Nop.Core.Configuration.ISettings: marker of a settings class stored as key/value rows.
namespace Nop.Core.Configuration;

public interface ISettings
{
}
