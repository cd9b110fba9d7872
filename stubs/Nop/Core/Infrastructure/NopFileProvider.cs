// Stand-in for nopCommerce's Nop.Core.Infrastructure file provider: paths "~/..." map under the host's base directory.
using System.Text;

namespace Nop.Core.Infrastructure;

public interface INopFileProvider
{
    string MapPath(string path);

    bool FileExists(string filePath);

    Task<string> ReadAllTextAsync(string path, Encoding encoding);
}

public class NopFileProvider : INopFileProvider
{
    /// <summary>
    /// Paths resolve under the application's binary folder, not under the web host's content root
    /// as in nopCommerce.
    /// </summary>
    protected string Root { get; } = AppContext.BaseDirectory;

    public virtual string MapPath(string path)
    {
        if (string.IsNullOrEmpty(path))
            return Root;
        if (Path.IsPathRooted(path) && path.StartsWith(Root, StringComparison.Ordinal))
            return path;

        var relative = path.Replace('\\', '/').TrimStart('~').TrimStart('/');
        return Path.GetFullPath(Path.Combine(Root, relative.Replace('/', Path.DirectorySeparatorChar)));
    }

    public virtual bool FileExists(string filePath) => File.Exists(filePath);

    public virtual Task<string> ReadAllTextAsync(string path, Encoding encoding) => File.ReadAllTextAsync(path, encoding);
}
