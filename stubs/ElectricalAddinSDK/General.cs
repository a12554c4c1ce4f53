// Stand-in for the add-in SDK's general and misc parts (ElectricalAddinSDK.General, .Misc) and for the
// maker's utility library (EwCsUtility): the add-in base class, the container that hands the application
// to the commands, the host's common UI texts, the resource extractor and the registry reader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ElectricalAddinSDK.Commands;
using EwAPI;

namespace ElectricalAddinSDK.General
{
    public static class AddinContainer
    {
        private static readonly Dictionary<Type, object> instances = new();

        public static void Set<T>(T instance) => instances[typeof(T)] = instance;

        public static T Get<T>() => instances.TryGetValue(typeof(T), out object instance) ? (T)instance : default;
    }

    /// <summary>
    /// Base of an add-in's entry class: on load it creates the commands of the add-in's assembly and
    /// registers them by CreationOrder; on unload it unregisters them.
    /// </summary>
    public abstract class AbstractAddin
    {
        private readonly List<AbstractCommand> registeredCommands = new();

        protected virtual bool CanRegisterCommands() => true;

        public EwErrorCode onLoadAddin(EwApplicationX application)
        {
            AddinContainer.Set(application);
            EwErrorCode result = EwErrorCode.EW_NO_ERROR;
            if (!CanRegisterCommands())
            {
                return result;
            }

            var commands = LoadableTypes()
                .Where(type => !type.IsAbstract && typeof(AbstractCommand).IsAssignableFrom(type))
                .Select(type => (AbstractCommand)Activator.CreateInstance(type))
                .OrderBy(command => command.CreationOrder);
            foreach (AbstractCommand command in commands)
            {
                EwErrorCode errorCode = command.Register();
                if (errorCode == EwErrorCode.EW_NO_ERROR)
                {
                    registeredCommands.Add(command);
                }
                else
                {
                    result = errorCode;
                }
            }
            return result;
        }

        /// <summary>The add-in's types, less those whose base cannot be loaded here (WPF under Mono).</summary>
        private IEnumerable<Type> LoadableTypes()
        {
            try
            {
                return GetType().Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null);
            }
        }

        public EwErrorCode onUnloadAddin()
        {
            EwErrorCode result = EwErrorCode.EW_NO_ERROR;
            foreach (AbstractCommand command in Enumerable.Reverse(registeredCommands))
            {
                EwErrorCode errorCode = command.Unregister();
                result = errorCode != EwErrorCode.EW_NO_ERROR ? errorCode : result;
            }
            registeredCommands.Clear();
            return result;
        }
    }

    public enum EwUiCommonResourceText
    {
        k_EW_STR_RESET_CACHE_OF_ECP_PAN,
        k_EW_STR_RESET_CACHE_OF_ECP_PAN_TOOLTIP,
        k_EW_STR_THIS_COMMAND_WILL_REMOVE_ALL_ECP_CACHE,
        k_EW_STR_YEW_ECP_CACHE_WILL_BE_REMOVED,
        k_EW_STR_ECP_DO_NOTHING,
        k_EW_STR_ECP_ERROR_IMPOSSIBLE_TO_FIND_EXE,
        k_EW_STR_ECP_DELETE_DOWNLOADED_ARCHIVE,
        k_EW_STR_ECP_RUN_THE_ARCHIVE_WIZARD,
        k_EW_STR_ECP_IMPORT_PROCESS_STATUS_DOWNLOAD,
        k_EW_STR_UNARCHIVE,
        k_EW_STR_ECP_OBJECT_WILL_BE_ADDED_AUTOMATICALLY_TO_THE_ENVIRONNEMENT,
        k_EW_STR_ECP_ARE_YOU_SURE_TO_PROCEED,
        k_EW_STR_DO_NOT_SHOW_AGAIN,
        k_EW_STR_ECP_UNARCHIVE_WITHOUT_WIZARD,
        k_EW_STR_ECP_CANNOT_LOAD_ADDIN,
        k_EW_STR_ECP_DISPLAY_SIDE_PANEL_FOR,
        k_EW_STR_ECP_ERROR_IMPOSSIBLE_TO_DISPLAY_ECP_PAN,
        k_EW_STR_ECP_LOADING_DOWNLOADER,
        k_EW_STR_ECP_TIME_OUT,
    }

    /// <summary>Reads the texts of EwUiCommonResourceText.txt, one "name&lt;TAB&gt;text" a line, "#" for comments.</summary>
    public static class ResourceMapping
    {
        private static readonly Lazy<Dictionary<string, string>> texts = new(() =>
        {
            using var reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("EwUiCommonResourceText.txt"));
            return reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(line => !line.StartsWith("#")).Select(line => line.Split('\t')).ToDictionary(fields => fields[0], fields => fields[1]);
        });

        public static string LoadStrEwiUiRc(EwUiCommonResourceText text) => texts.Value[text.ToString()];
    }
}

namespace ElectricalAddinSDK.Misc
{
    using ElectricalAddinSDK.General;

    public static class EmbeddedResourceExtractor
    {
        /// <summary>
        /// Writes the embedded resource of that name, from whichever loaded assembly holds it, into the
        /// application's temporary folder and gives the file's path.
        /// </summary>
        public static string ExtractResourceFileInApplicationTemp(string resourceName)
        {
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies()
                .First(a => !a.IsDynamic && a.GetManifestResourceNames().Contains(resourceName));
            string path = Path.Combine(AddinContainer.Get<EwApplicationX>().getFolderPath(EwApplicationFolderPathValue.kApplicationFolderTemporary, out _), resourceName);
            using Stream resource = assembly.GetManifestResourceStream(resourceName);
            using FileStream file = File.Create(path);
            resource.CopyTo(file);
            return path;
        }
    }
}

namespace EwCsUtility
{
    /// <summary>Reads the current user's registry (Mono keeps one).</summary>
    public static class EwUtilsRegistry
    {
        public static string getCurrentUserValue(string keyName, string valueName)
        {
            using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyName);
            return key?.GetValue(valueName)?.ToString();
        }
    }
}
