/*
 * Registers and removes the application in two places through injected services: the startup list
 * and the shell context menu for image files. The startup entry points at MireZo.exe in the
 * assembly's directory under one fixed name. Context-menu work covers two entry names, one per
 * client executable, each in a current and an older form. RegisterToContextMenu first clears every
 * variant, then adds an entry for each client whose executable sits beside the assembly. The
 * isTeams flag only decides which of the two entries gets the access key.
 */
using System.IO;
using System.Linq;
using Velretra.MireZo.Model.App;
using Velretra.MireZo.Model.Service;
using Velretra.MireZo.Properties;
using Velretra.Base;

namespace Velretra.MireZo.UI.App
{
    public class AppRegistrar
    {
        /// <summary>
        /// Only these extensions get new context-menu entries; the lookup and removal loops also
        /// cover the extra key "image".
        /// </summary>
        private static readonly string[] SupportedExtensions = {".png", ".gif", ".jpg", ".jpeg"};

        private static readonly string ContextMenuAppNameStandard = "Velretra";
        private static readonly string ContextMenuAppNameTeams = "VelretraTeams";
        private static readonly string StartupAppName = "Velretra";
        private static readonly string ExeFileNameStandard = ClientAppDetector.ExeFileNameStandard;
        private static readonly string ExeFileNameTeams = ClientAppDetector.ExeFileNameTeams;
        private static readonly string ExeFileNameStation = "MireZo.exe";

        private readonly IContextMenuService _contextMenuService;
        private readonly IStartupService _startupService;
        private readonly bool _isTeams;
        /// <summary>
        /// Directory of the running assembly, read once; every executable path below is built from
        /// it.
        /// </summary>
        private readonly string _appDir;

        public AppRegistrar(IContextMenuService contextMenuService, IStartupService startupService, IPathProvider pathProvider, bool isTeams)
        {
            _contextMenuService = contextMenuService;
            _startupService = startupService;
            _isTeams = isTeams;
            _appDir = pathProvider.GetAssemblyContainingDirectory();
        }

        /// <summary>
        /// The startup entry launches MireZo.exe, not either of the context-menu executables.
        /// </summary>
        public void RegisterToStartupApps()
        {
            _startupService.RegisterApp(StartupAppName, Path.Combine(_appDir, ExeFileNameStation));
        }

        public void UnregisterFromStartupApps()
        {
            _startupService.UnregisterApp(StartupAppName);
        }

        /// <summary>
        /// Returns true at the first hit, where any of five keys ("image" plus the four extensions)
        /// carries either entry name in either form, so up to twenty checks run when nothing is
        /// registered.
        /// </summary>
        public bool IsRegisteredToContextMenu()
        {
            foreach (var extension in new []{"image" }.Concat(SupportedExtensions))
            {
                if (_contextMenuService.IsAppRegistered(extension, ContextMenuAppNameStandard))
                {
                    return true;
                }
                if (_contextMenuService.IsAppRegistered(extension, ContextMenuAppNameTeams))
                {
                    return true;
                }
                if (_contextMenuService.IsAppRegisteredOld(extension, ContextMenuAppNameStandard))
                {
                    return true;
                }
                if (_contextMenuService.IsAppRegisteredOld(extension, ContextMenuAppNameTeams))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes all four variants from every key, including "image", so entries left by either
        /// client or by the older form are cleared.
        /// </summary>
        public void UnregisterFromContextMenu()
        {
            foreach (var extension in new []{"image" }.Concat(SupportedExtensions))
            {
                _contextMenuService.UnregisterApp(extension, ContextMenuAppNameStandard);
                _contextMenuService.UnregisterApp(extension, ContextMenuAppNameTeams);
                _contextMenuService.UnregisterAppOld(extension, ContextMenuAppNameStandard);
                _contextMenuService.UnregisterAppOld(extension, ContextMenuAppNameTeams);
            }
        }

        /// <summary>
        /// Clearing first means an executable that is no longer in the directory leaves no stale
        /// entry, since its register step returns early without adding one.
        /// </summary>
        public void RegisterToContextMenu()
        {
            UnregisterFromContextMenu();
            RegisterStandardToContextMenu();
            RegisterTeamsToContextMenu();
        }

        private void RegisterStandardToContextMenu()
        {
            string exePath = Path.Combine(_appDir, ExeFileNameStandard);
            if (!File.Exists(exePath))
            {
                return;
            }

            // For an assembly directory of C:\App this gives "C:\App\<exe>" "%1"; the shell puts
            // the clicked file's path in place of %1, and the quotes keep paths with spaces
            // intact.
            string command = $"\"{exePath}\" \"%1\"";
            string appDisplayName = Resources.ContextSendToVelretra;
            // The access key is added only to the entry matching this installation, so only one of
            // the two menu items claims G.
            if (!_isTeams)
            {
                appDisplayName += " (&G)";
            }

            foreach (var extension in SupportedExtensions)
            {
                _contextMenuService.RegisterApp(extension, ContextMenuAppNameStandard, appDisplayName, exePath, command);
            }
        }

        private void RegisterTeamsToContextMenu()
        {
            string exePath = Path.Combine(_appDir, ExeFileNameTeams);
            if (!File.Exists(exePath))
            {
                return;
            }

            string command = $"\"{exePath}\" \"%1\"";
            string appDisplayName = Resources.ContextSendToVelretraTeams;
            if (_isTeams)
            {
                appDisplayName += " (&G)";
            }

            foreach (var extension in SupportedExtensions)
            {
                _contextMenuService.RegisterApp(extension, ContextMenuAppNameTeams, appDisplayName, exePath, command);
            }
        }
    }
}
