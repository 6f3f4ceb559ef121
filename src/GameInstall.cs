/*
 * Locates a game installation and installs, removes and inspects TARS files in it. findInstall
 * picks the install root, first from a path given by the caller and then from a registry entry, by
 * checking the valid assembly specs. findTARS then checks the TARS folder against the two specs
 * loaded from the deploy folder at construction. installTARS and uninstallTARS copy or delete
 * those files and edit Export.lua and config.lua under Config\Export. Every text edit goes through
 * fileReplaceMatch, which rewrites a whole file from a hidden .tmp copy and restores it on
 * failure, while the reads scan files line by line.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX.DirectInput;

namespace TARS_Config
{
    public class GameInstall
    {
        /// <summary>
        /// Path under the game install root that holds Export.lua, config.lua and the TARS export
        /// script; several methods append file names to it with a literal backslash.
        /// </summary>
        public const string exportFolder = @"Config\Export";
        public const string tarsFolder = "TARS";
        public const string deployFolder = "deploy";
        public const string exportLua = "Export.lua";
        public const string configFile = "config.lua";

        /// <summary>
        /// Subfolder under the install root where findInPath looks for each valid assembly.
        /// </summary>
        private string assemblyLocation;
        private string registryPath;
        private string exportFile;
        private string installPath;
        /// <summary>
        /// findInPath checks these in array order, and the first spec that matches wins.
        /// </summary>
        private FileSpec[] validAssemblies;
        private string coreLuacFile;
        private FileSpec coreLuacSpec;
        /// <summary>
        /// loadAssemblyInfo builds both specs from the deploy folder, and they stay null if that
        /// fails; findTARS, installTARS and uninstallTARS take their file names from them.
        /// </summary>
        private FileSpec exporterSpec;

        public GameInstall(string assemblyLocation, string registryPath, string coreLuacFile, string exportFile, FileSpec[] validAssemblies)
        {
            installPath = "";
            this.assemblyLocation = assemblyLocation;
            this.registryPath = registryPath;
            this.exportFile = exportFile;
            this.validAssemblies = validAssemblies;
            this.coreLuacFile = coreLuacFile;
            // Runs in the constructor so that both TARS specs exist before any check, install or
            // uninstall call.
            loadAssemblyInfo();
        }

        /// <summary>
        /// Builds searchPath\assemblyLocation\name for each valid spec and returns the first spec
        /// whose match accepts that file, or null when none does or the array is empty.
        /// </summary>
        public FileSpec findInPath(string searchPath)
        {
            FileSpec assemblyMatched = null;
            foreach (FileSpec fs in validAssemblies)
            {
                string assemblyPath = Path.Combine(assemblyLocation, fs.getName());
                string pathExp = Path.Combine(searchPath, assemblyPath);
                if (fs.match(pathExp))
                {
                    assemblyMatched = fs;
                    break;
                }
            }
            return assemblyMatched;
        }

        /// <summary>
        /// Tries the caller's path first and then the registry Path value. On a match it returns
        /// that root and sets resultSpec; otherwise it returns null and leaves resultSpec as it
        /// was. The local installPath shadows the field, so the field is not changed here.
        /// </summary>
        public string findInstall(string searchPath, ref FileSpec resultSpec)
        {
            string installPath = null;
            FileSpec assemblyMatched = null;

            // First test the searchPath argument (which is really the path to the iFace 
            // instance that called TARSConfig).  This will be the case if we're invoked
            // as a result of a modification to Export.lua
            if (searchPath != null)
            {
                assemblyMatched = findInPath(searchPath);
            }

            // If it didn't match, we were not invoked from an iFace export script change
            // or the iFace instance was not the one we're looking for.  So, obtain and 
            // test the iFace path.
            if (assemblyMatched == null)
            {
                // Determine path indicated by the registry setting
                String regPath = TARSConfig.detectAppPath(registryPath, "Path");
                // A missing registry value leaves both results unset, and the method returns null.
                if (regPath != null)
                {
                    assemblyMatched = findInPath(regPath);
                    if (assemblyMatched != null)
                    {
                        installPath = regPath;
                        resultSpec = assemblyMatched;
                    }
                }
            }
            else
            {
                installPath = searchPath;
                resultSpec = assemblyMatched;
            }

            return installPath;
        }

        /// <summary>
        /// Returns differentVersion when a TARS file doesn't match its spec, and corrupted when one
        /// is missing or the export script under Config\Export is absent; otherwise it returns OK.
        /// The exporter is checked first, and the first failing spec decides the state.
        /// </summary>
        public InstallState findTARS(string searchPath)
        {
            InstallState installState = InstallState.OK;
            FileSpec[] tarsInstallfiles =
            {
                exporterSpec,
                coreLuacSpec
            };

            string tarsFolderPath = Path.Combine(searchPath, tarsFolder);
            try
            {
                MatchStatus matchStatus = MatchStatus.OK;
                foreach (FileSpec item in tarsInstallfiles)
                {
                    string filePath = Path.Combine(tarsFolderPath, item.getName());
                    item.match(filePath, ref matchStatus);
                    if (matchStatus != MatchStatus.OK)
                    {
                        if (matchStatus == MatchStatus.fileIncorrect)
                        {
                            installState = InstallState.differentVersion;
                            break;
                        }
                        else if (matchStatus != MatchStatus.fileNotFound)
                        {
                            // Any other failing status ends the scan with the state still OK, so
                            // the export script check below still runs.
                            break;
                        }
                        else
                        {
                            installState = InstallState.corrupted;
                            break;
                        }
                    }
                }

                // The export script is only looked for after the TARS folder checks left the state
                // at OK.
                if (installState == InstallState.OK)
                {
                    string exportPath = Path.Combine(searchPath, exportFolder + "\\" + exportFile);
                    FileInfo fi = new FileInfo(exportPath);
                    if (!fi.Exists)
                        installState = InstallState.corrupted;
                }
                
            }
            catch (System.Exception err)
            {
                // Errors are shown to the user rather than thrown, and the state found so far is
                // returned.
                MessageBox.Show("There was a problem locating TARS:\n\n" + err.Message);
            }

            return installState;
        }

        public string getAssemblyLocation()
        {
            return assemblyLocation;
        }

        public void setInstallPath(string path)
        {
            installPath = path;
        }

        /// <summary>
        /// Copies both TARS files into the TARS folder, creating it if needed, and the export
        /// script into Config\Export, overwriting any existing copies. exportStatus reports whether
        /// config.lua already had exports enabled: false means this call switched them on. If any
        /// step throws, a message box is shown and exportStatus keeps its incoming value.
        /// </summary>
        public void installTARS(string installPath, string sourcePath, ref bool exportStatus)
        {
            try
            {
                string targetPath = Path.Combine(installPath, tarsFolder);
                string exportLuaFolder = Path.Combine(installPath, exportFolder);

                Directory.CreateDirectory(targetPath);
                File.Copy(Path.Combine(sourcePath, coreLuacSpec.getName()), Path.Combine(targetPath, coreLuacSpec.getName()), true);
                File.Copy(Path.Combine(sourcePath, exporterSpec.getName()), Path.Combine(targetPath, exporterSpec.getName()), true);
                File.Copy(Path.Combine(sourcePath, exportFile), Path.Combine(exportLuaFolder, exportFile), true);
                // The dofile line is added only when no uncommented one exists, so a reinstall
                // does not duplicate it.
                if (!tarsInExportLua(installPath))
                {
                    fileReplaceMatch(Path.Combine(exportLuaFolder, exportLua), exportFileMatch(), exportFileLine(), true);
                }

                if (!this.exportingEnabledInGame(installPath))
                {
                    this.changeExportSetting(installPath, true);
                    exportStatus = false;
                }
                else
                {
                    exportStatus = true;
                }
            }
            catch (System.Exception err)
            {
                MessageBox.Show("There was a problem installing TARS:\n\n" + err.Message);
            }
        }

        /// <summary>
        /// Deletes the three copied files, removes every uncommented dofile line for the export
        /// script from Export.lua and sets EnableExportScript in config.lua to exportOn. The TARS
        /// folder itself is left in place.
        /// </summary>
        public void uninstallTARS(string installPath, string sourcePath, bool exportOn)
        {
            try
            {
                string targetPath = Path.Combine(installPath, tarsFolder);
                string exportLuaFolder = Path.Combine(installPath, exportFolder);

                File.Delete(Path.Combine(targetPath, coreLuacSpec.getName()));
                File.Delete(Path.Combine(targetPath, exporterSpec.getName()));
                File.Delete(Path.Combine(exportLuaFolder, exportFile));
                // A null replacement deletes the dofile line together with the line breaks before
                // it.
                fileReplaceMatch(Path.Combine(exportLuaFolder, exportLua), exportFileMatch(), null, false);
                this.changeExportSetting(installPath, exportOn);
            }
            catch (System.Exception err)
            {
                MessageBox.Show("There was a problem uninstalling TARS:\n\n" + err.Message);
            }
        }

        /// <summary>
        /// Builds the specs from deploy\coreLuacFile and deploy\tarsexporter.luac as relative
        /// paths. If building either spec throws FileNotFoundException, that spec and any spec not
        /// yet built stay null.
        /// </summary>
        private void loadAssemblyInfo()
        {
            try
            {
                string path = Path.Combine(deployFolder, coreLuacFile);
                coreLuacSpec = new FileSpec(path);
                path = Path.Combine(deployFolder, "tarsexporter.luac");
                exporterSpec = new FileSpec(path);
            }
            catch (System.IO.FileNotFoundException)
            {

            }
        }

        /// <summary>
        /// Standby removes the dofile line from Export.lua. Leaving standby replaces each existing
        /// uncommented dofile line for the script with the standard line, or appends that line when
        /// none exists. Errors propagate to the caller.
        /// </summary>
        public void setStandby(string gamePath, bool standby)
        {
            string path = Path.Combine(Path.Combine(gamePath, exportFolder), exportLua);

            if (standby)
            {
                fileReplaceMatch(path, exportFileMatch(), null, false);
            }
            else
            {
                fileReplaceMatch(path, exportFileMatch(), exportFileLine(), true);
            }
        }

        /// <summary>
        /// Reads one value from the TARS export script and returns null when the setting is absent
        /// or the read fails.
        /// </summary>
        public string getExportSetting(string gamePath, string variable)
        {
            string path = Path.Combine(Path.Combine(gamePath, exportFolder), exportFile);
            string result = null;

            try
            {
                result = fileGetSetting(path, variable);
            }
            catch (System.Exception err)
            {
                MessageBox.Show("There was a problem reading the export setting of TARS:\n\n" + err.Message);
                return null;
            }

            return result;
        }

        /// <summary>
        /// Returns the value from the first line matching variable = value, cut at the first
        /// semicolon or whitespace and with double quotes removed; for example, the line name =
        /// "abc"; yields abc. Returns null when no line matches. The variable text is used as regex
        /// syntax, and a missing file throws from the StreamReader.
        /// </summary>
        public string fileGetSetting(string filePath, string variable)
        {
            // Since we don't matter where in the file we start, we'll open and look for a match.
            StreamReader sr = new StreamReader(filePath);
            string lineIn;
            string value = null;

            while ((lineIn = sr.ReadLine()) != null)
            {
                // If the current line is the uncommented variable we're looking for, read its value and 
                // finish up
                Match match = Regex.Match(lineIn, @"^.*(" + variable + @")\s*=\s*([^;\s]*)");
                if (match.Success)
                {
                    if (match.Groups.Count > 2)
                    {
                        value = Regex.Replace(match.Groups[2].Value, "\"", "");
                    }
                    break;
                }
            }
            sr.Close();
            return value;
        }

        /// <summary>
        /// Flips EnableExportScript in config.lua. The $1 group writes back the run of characters
        /// just before the name that contains no dash or whitespace, so a prefix joined to the name
        /// survives. Every matching occurrence is replaced, and a file already in the target state
        /// is rewritten unchanged.
        /// </summary>
        public void changeExportSetting(string gamePath, Boolean exportOn)
        {
            string path = Path.Combine(gamePath, exportFolder + "\\" + configFile);
            try
            {
                if (exportOn)
                {
                    fileReplaceMatch(path, @"([^-\s]*)EnableExportScript\s*=\s*false", "$1EnableExportScript = true", false);
                }
                else
                {
                    fileReplaceMatch(path, @"([^-\s]*)EnableExportScript\s*=\s*true", "$1EnableExportScript = false", false);
                }
            }
            catch (System.Exception err)
            {
                MessageBox.Show("There was a problem changing export settings:\n\n" + err.Message);
            }
        }

        /// <summary>
        /// True only when some line has EnableExportScript = true with no dash before it, so lines
        /// commented out with Lua's -- are ignored. A read error yields false after a message.
        /// </summary>
        public Boolean exportingEnabledInGame(string gamePath)
        {
            Boolean enabled = false;
            string path = Path.Combine(gamePath, exportFolder + "\\" + configFile);

            try
            {
                enabled = fileCheckRegexMatch(path, @"^[^\-]*EnableExportScript\s*=\s*true");
            }
            catch (System.Exception err)
            {
                MessageBox.Show("There was a problem checking export settings:\n\n" + err.Message);
            }

            return enabled;
        }

        /// <summary>
        /// Uses the same line test as exportingEnabledInGame, but looks for an uncommented dofile
        /// line naming the export script.
        /// </summary>
        public Boolean tarsInExportLua(string gamePath)
        {
            Boolean inFile = false;
            string path = Path.Combine(gamePath, exportFolder + "\\" + exportLua);

            try
            {
                inFile = fileCheckRegexMatch(path, @"^[^\-]*dofile.*" + exportFile);
            }
            catch (System.Exception err)
            {
                MessageBox.Show("There was a problem checking export settings:\n\n" + err.Message);
            }

            return inFile;
        }

        /// <summary>
        /// Replaces every setting = token in the export script with setting = value, quoting the
        /// value when asked. The token stops at whitespace, a line break or a semicolon, so a
        /// trailing semicolon stays: with setting port, value 5 and no quotes, port  =  42; becomes
        /// port = 5;.
        /// </summary>
        public void fileChangeScriptSetting(string gamePath, string setting, string value, Boolean quotes)
        {
            string path = Path.Combine(gamePath, exportFolder + "\\" + exportFile);
            if (quotes)
            {
                value = "\"" + value + "\"";
            }
            try
            {
                fileReplaceMatch(path, setting + @"\s*=\s*[^\r\n\s;]*", setting + " = " + value, false);
            }
            catch (System.Exception err)
            {
                MessageBox.Show("There was a problem changing export settings:\n\n" + err.Message);
            }
        }

        /// <summary>
        /// Tests the pattern against each line separately, so ^ anchors at a line start and a match
        /// cannot span lines; it stops at the first hit.
        /// </summary>
        private Boolean fileCheckRegexMatch(string filePath, string regex)
        {
            StreamReader sr = new StreamReader(filePath);
            String lineIn;
            Boolean match = false;

            while ((lineIn = sr.ReadLine()) != null)
            {
                Match m = Regex.Match(lineIn, regex);
                if (m.Success)
                {
                    match = true;
                    break;
                }
            }
            sr.Close();

            return match;
        }

        /// <summary>
        /// Rewrites filePath from a hidden .tmp copy. The whole text is normalised to CRLF and
        /// every regex match is replaced, with null acting as empty; when add is set and nothing
        /// matched, the replacement is appended. On failure the original is restored from the copy
        /// and the exception is rethrown, and the copy is deleted in finally. Returns whether a
        /// match was found.
        /// </summary>
        private Boolean fileReplaceMatch(string filePath, string regex, string replacement, Boolean add)
        {
            StreamReader sr;
            StreamWriter sw = null;
            FileStream fs;
            string backupPath = filePath + ".tmp";
            string content;
            Match match;
            Boolean matchFound = false;

            // Make a working copy as we read and modify.
            File.Copy(filePath, backupPath, true);
            File.SetAttributes(backupPath, FileAttributes.Hidden);

            fs = new FileStream(backupPath, FileMode.Open, FileAccess.ReadWrite);
            sr = new StreamReader(fs);

            try
            {
                // Opening the target for writing truncates it, which is why the copy is taken
                // first; that copy is the source for the restore below.
                sw = new StreamWriter(filePath, false);

                content = sr.ReadToEnd();
                correctLineFormats(ref content);

                // See if the search is found in the file
                match = Regex.Match(content, regex);
                // Regex.Replace replaces all matches, not only the one tested here.
                if (match.Success)
                {
                    if (replacement == null)
                    {
                        replacement = "";
                    }
                    content = Regex.Replace(content, regex, replacement);
                    matchFound = true;
                }

                // If we were told to add when nothing was found, do it.
                if (add && !matchFound)
                {
                    // When the replacement is null, nothing is appended here.
                    content += replacement;
                }
                sw.Write(content);

                sw.Flush();
                sw.Close();

                fs.Close();
            }
            catch (System.Exception se)
            {
                // Something went wrong with replacing, so close both files and revert
                fs.Close();
                if (sw != null)
                {
                    sw.Close();
                }
                File.Copy(backupPath, filePath, true);
                throw se;
            }
            finally
            {
                // Remove the backup file
                File.Delete(backupPath);
            }
            return matchFound;

        }
        /// <summary>
        /// Turns each LF not already preceded by CR into CRLF and leaves existing CRLF and lone CR
        /// alone, so a\nb\r\n becomes a\r\nb\r\n.
        /// </summary>
        private void correctLineFormats(ref string content)
        {
            // Ensure all EOL are CR / LF
            content = Regex.Replace(content, "(?<!\r)\n", "\r\n");
        }

        /// <summary>
        /// Line-based variant: each line matching the pattern is replaced by replacement, or
        /// dropped when it is null, and other lines are copied. Lines are rejoined with CRLF, add
        /// appends the replacement on a new line when nothing matched, and finalLF adds one more
        /// CRLF at the end.
        /// </summary>
        private Boolean fileReplaceMatchedLineOld(string filePath, string regex, string replacement, Boolean add, Boolean finalLF)
        {
            StreamReader sr;
            StreamWriter sw;
            FileStream fs;
            string backupPath = filePath + ".tmp";
            string lineIn;
            Match match;
            Boolean matchFound = false;

            // Make a working copy as we read and modify.
            File.Copy(filePath, backupPath, true);
            File.SetAttributes(backupPath, FileAttributes.Hidden);

            fs = new FileStream(backupPath, FileMode.Open, FileAccess.ReadWrite);
            sr = new StreamReader(fs);
            sw = new StreamWriter(filePath, false);

            while ((lineIn = sr.ReadLine()) != null)
            {
                match = Regex.Match(lineIn, regex);
                long pos = sr.BaseStream.Position;
                if (match.Success)
                {
                    matchFound = true;
                    // If null was passed as replacement, just delete the line, don't rewrite it
                    if (replacement != null)
                    {
                        sw.Write(replacement);
                    }
                }
                else
                {
                    sw.Write(lineIn);
                }
                // Even though we're reading a file with LF designations and need to write out
                // CRLF, the final LF never gets a CR written out
                if (!sr.EndOfStream)
                {
                    sw.Write("\r\n");
                }
            } //while

            // If we were told to add when nothing was found, do it.
            if (add && !matchFound)
            {
                sw.Write("\r\n");
                sw.Write(replacement);
            }

            if (finalLF)
            {
                sw.Write("\r\n");
            }

            sw.Flush();
            sw.Close();

            fs.Close();

            // Remove the backup file
            File.Delete(backupPath);
            return matchFound;
        }

        /// <summary>
        /// The pattern matches an uncommented dofile line with the line breaks before it, so the
        /// line that exportFileLine appends is removed whole and the lines around it stay apart.
        /// </summary>
        private string exportFileMatch()
        {
            // Example: appending exportFileLine to line1\r\n gives line1\r\n\r\ndofile(...)\r\n.
            // This pattern then takes \r\n\r\n plus the dofile text, leaving line1\r\n again. Dots
            // in exportFile act as regex wildcards.
            return @"(?m)[\r\n]*^[^\-\r\n]*dofile.*" + exportFile + @"[^\r\n]*";
        }
        /// <summary>
        /// The leading CRLF keeps the line apart from a last line that has no line break, and the
        /// trailing CRLF ends it. The path is relative, starting ./Config/Export, with forward
        /// slashes.
        /// </summary>
        private string exportFileLine()
        {
            return "\r\ndofile(\"./Config/Export/" + exportFile + "\")\r\n";
        }
    }
}
