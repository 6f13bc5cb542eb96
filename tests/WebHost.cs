using System;
using System.Configuration;
using System.Reflection;
using System.Web;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

static class WebHost
{
    /// <summary>
    /// When System.Web starts, Mono swaps the configuration system for the web one, which finds no
    /// Web.config outside a host: the tests put a fresh one of the assembly's own configuration
    /// (App.config) back, which also rereads it after Helpers.Setting. System.Web's own sections
    /// (read by HttpCookie, for one) need the test folder as the application's.
    /// </summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Init()
    {
        AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/");
        AppDomain.CurrentDomain.SetData(".appVPath", "/");
        _ = HttpRuntime.Cache;
        typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem")));
    }
}
