// Stand-in for Velretra.Base: the same path and time providers, and an AutoProxyRetryer that
// tries with the IE proxy configuration and then once without; it does not read the setting store.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Velretra.Base
{
    public interface IPathProvider
    {
        string GetAssemblyContainingDirectory();
    }

    public class PathProvider : IPathProvider
    {
        public string GetAssemblyContainingDirectory()
        {
            return Path.GetDirectoryName(typeof(PathProvider).Assembly.Location);
        }
    }

    public interface ITimeProvider
    {
    }

    public class TimeProvider : ITimeProvider
    {
    }
}

namespace Velretra.Base.Utils
{
    public class AutoProxyRetryer
    {
        public AutoProxyRetryer(Velretra.Base.Setting.Store.ISettingStore settingStore)
        {
        }

        public async Task<T> InvokeAsync<T>(Func<bool, Task<T>> action)
        {
            try
            {
                return await action(true);
            }
            catch (Exception)
            {
                return await action(false);
            }
        }
    }
}
