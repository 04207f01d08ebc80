// Stand-in for ElteLix.SecurePullPrint.Core.ShortcutHelper (maker's library, not in the repository): stands in for
// the Windows shell's all-users Start menu, keeping the shortcuts in one file under the temp folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace ElteLix.SecurePullPrint.Core
{
    public static class ShortcutHelper
    {
        public class Shortcut
        {
            public string Folder { get; set; }
            public string Name { get; set; }
            public string Target { get; set; }
            public string Arguments { get; set; }
            public string AppUserModelId { get; set; }
            public string IconPath { get; set; }
            public string Description { get; set; }
        }

        private static readonly object LockObj = new object();

        public static string StateFile { get; set; } = Path.Combine(Path.GetTempPath(), "SecurePullPrint.Shortcuts.json");

        public static void CreateShortcutForAllUsers(string target, string arguments, string shortcutName, string appUserModelId, string iconPath, string folder, string description)
        {
            Update(list =>
            {
                list.RemoveAll(s => SameFolder(s.Folder, folder) && string.Equals(s.Name, shortcutName, StringComparison.OrdinalIgnoreCase));
                list.Add(new Shortcut { Folder = folder, Name = shortcutName, Target = target, Arguments = arguments, AppUserModelId = appUserModelId, IconPath = iconPath, Description = description });
            });
        }

        /// <summary>Removes the shortcuts of the folder that point at the target.</summary>
        public static void DeleteTargetedShortcutForAllUsers(string folder, string target)
        {
            Update(list => list.RemoveAll(s => SameFolder(s.Folder, folder) && string.Equals(s.Target, target, StringComparison.OrdinalIgnoreCase)));
        }

        public static bool ShortcutFolderHasAnyShortcut(string folder)
        {
            lock (LockObj)
            {
                return Load().Any(s => SameFolder(s.Folder, folder));
            }
        }

        private static bool SameFolder(string a, string b) =>
            string.Equals(a?.Replace('\\', '/').Trim('/'), b?.Replace('\\', '/').Trim('/'), StringComparison.OrdinalIgnoreCase);

        private static void Update(Action<List<Shortcut>> change)
        {
            lock (LockObj)
            {
                var list = Load();
                change(list);
                File.WriteAllText(StateFile, JsonConvert.SerializeObject(list, Formatting.Indented));
            }
        }

        private static List<Shortcut> Load() =>
            File.Exists(StateFile) ? JsonConvert.DeserializeObject<List<Shortcut>>(File.ReadAllText(StateFile)) ?? new List<Shortcut>() : new List<Shortcut>();
    }
}
