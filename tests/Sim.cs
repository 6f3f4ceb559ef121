/*
 * Builds a throwaway simulator folder and a run folder under one temp root, points the registry
 * and working directory at them, and puts both back on Dispose. The field initializers capture the
 * previous directory and registry value before the constructor changes anything. makeGame can add
 * more folders with the same executable.
 */
using System;
using System.IO;
using Microsoft.Win32;

// The tests share the working directory and the registry, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TARS_Config.Tests
{
    /// <summary>
    /// A simulator folder that the registry points at, and a working directory laid out as the
    /// program's output folder: deploy/, and assemblies.txt listing the simulator's executable.
    /// </summary>
    public class Sim : IDisposable
    {
        public readonly string root = Path.Combine(Path.GetTempPath(), "tars-" + Guid.NewGuid());
        public readonly string game;
        private readonly string oldDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// CreateSubKey creates the key if absent; with no Path value GetValue gives null, which
        /// Dispose turns back into a deleted value.
        /// </summary>
        private readonly object oldPath = Registry.CurrentUser.CreateSubKey(TARSConfig.gameRegistryPath).GetValue("Path");

        public Sim()
        {
            game = makeGame("game");
            string run = Path.Combine(root, "run");
            Directory.CreateDirectory(Path.Combine(run, GameInstall.deployFolder));
            // The deploy files come from the folder beside the test assemblies.
            foreach (string f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GameInstall.deployFolder)))
            {
                File.Copy(f, Path.Combine(run, GameInstall.deployFolder, Path.GetFileName(f)));
            }
            FileSpec exe = new FileSpec(Path.Combine(game, "bin", "stable", "DCS.exe"));
            // One name|digest line for the fresh executable makes the registry install count as a
            // known version.
            File.WriteAllText(Path.Combine(run, TARSConfig.assembliesFile), exe.getName() + "|" + exe.getMD5() + "\r\n");
            Directory.SetCurrentDirectory(run);
            setRegistryPath(game);
        }

        public string makeGame(string name)
        {
            string dir = Path.Combine(root, name);
            Directory.CreateDirectory(Path.Combine(dir, "bin", "stable"));
            Directory.CreateDirectory(Path.Combine(dir, "Config", "Export"));
            // Every game gets the same executable text, so folders made here share one digest;
            // export starts off with no dofile line.
            File.WriteAllText(Path.Combine(dir, "bin", "stable", "DCS.exe"), "simulator");
            File.WriteAllText(Path.Combine(dir, "Config", "Export", "Export.lua"), "-- other exports\r\n");
            File.WriteAllText(Path.Combine(dir, "Config", "Export", "config.lua"), "EnableExportScript = false\r\n");
            return dir;
        }

        public string file(params string[] parts)
        {
            return Path.Combine(game, Path.Combine(parts));
        }

        public string read(params string[] parts)
        {
            return File.ReadAllText(file(parts));
        }

        public static void setRegistryPath(object path)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(TARSConfig.gameRegistryPath))
            {
                // Null deletes the value; false keeps that from throwing when it is already gone.
                if (path == null)
                    key.DeleteValue("Path", false);
                else
                    key.SetValue("Path", path);
            }
        }

        public void Dispose()
        {
            // The working directory leaves run before root, which contains it, is deleted.
            Directory.SetCurrentDirectory(oldDirectory);
            setRegistryPath(oldPath);
            Directory.Delete(root, true);
        }
    }
}
