/*
 * Builds per-user folders under local application data, named from the assembly's company
 * attribute, for cache, lock, last-upload and working temp files, and deletes cache files older
 * than three days. It also finds an installed Iris program by trying an App Paths registry entry,
 * then fixed Program Files (x86) locations, then a path saved in roaming settings. From that
 * location it derives the task executable and a DLL version. The cache, lock and last-upload
 * getters create any missing folder on each call, so callers can use the path at once. Small
 * helpers join paths, delete files without throwing and turn text into a safe file name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace SolbeTo.Internal
{
    public static class FileHelpers
    {
        /// <summary>
        /// Holds the company name after the first GetCompany call; it stays empty until then.
        /// </summary>
        private static string _company = string.Empty;
        /// <summary>
        /// An executable registers its full path as the default value of a subkey under this key,
        /// named after the executable's file name.
        /// </summary>
        private const string KeyBase = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths";

        /// <summary>
        /// Returns the root that the other folders hang under, for example
        /// LocalApplicationData\My_Company, creating it if it is missing.
        /// </summary>
        public static string GetCompanyFolder()
        {
            var localApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            localApplicationData = Path.Combine(localApplicationData, GetCompany());
            if (!Directory.Exists(localApplicationData))
            {
                Directory.CreateDirectory(localApplicationData);
            }
            return localApplicationData;
        }

        /// <summary>
        /// Unlike the cache and lock folders, this subfolder is not marked Hidden.
        /// </summary>
        public static string GetLastUploadFolder()
        {
            var lu = Path.Combine(GetCompanyFolder(), "lastupload");
            if (!Directory.Exists(lu))
            {
                Directory.CreateDirectory(lu);
            }
            return lu;
        }

        /// <summary>
        /// Builds the company root inline rather than through GetCompanyFolder, with the same
        /// result.
        /// </summary>
        public static string GetLockFolder()
        {
            var localApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            localApplicationData = Path.Combine(localApplicationData, GetCompany());
            if (!Directory.Exists(localApplicationData))
            {
                Directory.CreateDirectory(localApplicationData);
            }
            var lf = Path.Combine(localApplicationData, "lock");
            if (!Directory.Exists(lf))
            {
                // Hidden is applied only when the folder is created here, so a folder that already
                // exists and is visible stays visible.
                Directory.CreateDirectory(lf).Hidden();
            }
            return lf;
        }

        /// <summary>
        /// fileName is taken relative to the cache folder; a directory with that name gives false,
        /// because File.Exists checks only for files.
        /// </summary>
        public static bool IsFileCached(string fileName)
        {
            return File.Exists(Path.Combine(GetCacheFolder(), fileName));
        }

        public static string GetCacheFolder()
        {
            var localApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            localApplicationData = Path.Combine(localApplicationData, GetCompany());
            if (!Directory.Exists(localApplicationData))
            {
                Directory.CreateDirectory(localApplicationData);
            }
            var cf = Path.Combine(localApplicationData, "cache");
            if (!Directory.Exists(cf))
            {
                Directory.CreateDirectory(cf).Hidden();
            }
            return cf;
        }

        /// <summary>
        /// Builds the path only and does not check that the file exists.
        /// </summary>
        public static string GetCacheFilePath(string fileName)
        {
            return Path.Combine(GetCacheFolder(), fileName);
        }

        /// <summary>
        /// Copy file to cache.
        /// </summary>
        /// <param name="filePath"></param>
        public static bool CacheFile(string filePath)
        {
            try
            {
                var cf = GetCacheFolder();
                // The inner Combine gives an absolute path, and Path.Combine returns a rooted
                // second argument as it is, so cpath is the cache folder plus the source file's
                // name.
                var cpath = Path.Combine(filePath, Path.Combine(cf, Path.GetFileName(filePath)));
                // An existing cached copy is overwritten, and any failure, such as a missing
                // source, is reported as false instead of being thrown.
                File.Copy(filePath, cpath, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// ハンドバンド部品データなどがもつ氏名、会社などの個人情報は
        /// 利用目的等によって利用期限を定められている。
        /// その期限を守るために、古いキャッシュ情報を削除する。
        /// </summary>
        public static void DeleteExpiredCacheFiles()
        {
            var cacheHome = GetCacheFolder();
            if (!Directory.Exists(cacheHome))
            {
                return;
            }
            var files = Directory.GetFiles(cacheHome);
            foreach (var item in files)
            {
                // The cutoff is midnight three days before today: if today is a Thursday, a file
                // last written on Monday morning is kept and one written on Sunday night is
                // deleted.
                if (File.GetLastWriteTime(item) < DateTime.Today.AddDays(-3))
                {
                    // A file that is locked or read-only is skipped, and the loop goes on to later
                    // files.
                    SafeDelete(item);
                }
            }
        }

        /// <summary>
        /// Reads the attribute only while the cached value is empty, then reuses it on later calls.
        /// </summary>
        private static string GetCompany()
        {
            if (string.IsNullOrEmpty(_company))
            {
                var editingAssembly = Assembly.GetExecutingAssembly();
                _company = ((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(editingAssembly, typeof(AssemblyCompanyAttribute), false)).Company;
                // Spaces become underscores, so a company of "My Company" gives the folder name
                // "My_Company".
                _company = _company.Replace(" ", "_");
            }
            return _company;
        }

        public static string CreateWorkingTempFolder()
        {
            var localApplicationData = GetBaseWorkingTempFolder();
            if (!Directory.Exists(localApplicationData))
            {
                Directory.CreateDirectory(localApplicationData).Hidden();
            }
            // Each call makes a new, randomly named folder inside tmp, so two calls never return
            // the same folder.
            var workingTemp = Path.Combine(localApplicationData, Path.GetRandomFileName());
            Directory.CreateDirectory(workingTemp);
            return workingTemp;
        }

        public static string GetBaseWorkingTempFolder()
        {
            // Only computes the path; CreateWorkingTempFolder is what creates tmp and hides it.
            return Path.Combine(GetCompanyFolder(), "tmp");
        }

        public static string GetPathForExe(string fileName)
        {
            // Looks under HKLM only; fileName is the executable's name, such as "IrisBG.exe".
            var rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey($@"{KeyBase}\{fileName}");
            object value = null;
            if (rk != null)
            {
                value = rk.GetValue(string.Empty);
                rk.Close();
            }
            // Gives null when the key or its default value is absent.
            return (string)value;
        }

        /// <summary>
        /// Used both as an extension and as a plain static call, as in GetIrisTaskFromIrisExe.
        /// </summary>
        public static string Combine(this string the, string other)
        {
            return Path.Combine(the, other);
        }

        public static void HideDirectory(this string the)
        {
            // The OR keeps the folder's other attributes, and the write is skipped when Hidden is
            // already set.
            var di = new DirectoryInfo(the);
            if (!di.Attributes.HasFlag(FileAttributes.Hidden))
            {
                di.Attributes |= FileAttributes.Hidden;
            }
        }

        public static void Hidden(this DirectoryInfo di)
        {
            if (!di.Attributes.HasFlag(FileAttributes.Hidden))
            {
                di.Attributes |= FileAttributes.Hidden;
            }
        }

        public static void DeleteCachedFile(string identifier)
        {
            // identifier is the cached file's name inside the cache folder; any failure to delete
            // is ignored.
            var dp = Path.Combine(GetCacheFolder(), identifier);
            try
            {
                if (File.Exists(dp))
                {
                    File.Delete(dp);
                }
            }
            catch (Exception)
            {                
            }
        }

        public static void SafeDelete(string path)
        {
            try
            {
                // File.Delete does not throw for a file that does not exist, and any other error
                // is swallowed.
                File.Delete(path);
            }
            catch (Exception)
            {
            }            
        }

        public static string GetIrisVersion()
        {
            try
            {
                var irisPath = GetIrisPath();
                // The version comes from Corema.SysConfig.dll beside the found Iris executable;
                // any exception, such as a missing DLL, gives "NOT SET" instead.
                var fvi = FileVersionInfo.GetVersionInfo(Path.Combine(Path.GetDirectoryName(irisPath) ?? string.Empty, "Corema.SysConfig.dll"));
                return fvi.FileVersion;
            }
            catch (Exception)
            {
                return "NOT SET";
            }
        }

        public static string GetAppManPath()
        {
            // Gives the full path of the running program's own executable.
            var process = Process.GetCurrentProcess();
            var pm = process.MainModule;
            if (pm == null)
            {
                throw new Exception("Main module not found.");
            }            
            return pm.FileName;
        }

        /// <summary>
        /// WAS_INSTALLED 用
        /// </summary>
        public static string GetIrisPath()
        {
            // The App Paths entry is used only when it names a file that exists.
            var irisPath = FileHelpers.GetPathForExe("IrisBG.exe");
            if (File.Exists(irisPath))
            {
                return irisPath;
            }
            // Fallback when the registry gives no existing file: the install folders are tried in
            // the order Compositae, Evrinor Iris4, Evrinor Iris3.
            var possibleIrisFolders = GetPossibleIrisFolders();
            var possibleIrisPath3 = possibleIrisFolders.iris3;
            var possibleIrisPath4 = possibleIrisFolders.iris4;
            var possibleCoremaPath = possibleIrisFolders.corema;
            var found3 = File.Exists(possibleIrisPath3);
            var found4 = File.Exists(possibleIrisPath4);
            var coremaFound = File.Exists(possibleCoremaPath);
            if (coremaFound)
            {
                irisPath = possibleCoremaPath;
            }
            else if (found4)
            {
                irisPath = possibleIrisPath4;
            }
            else if (found3)
            {
                irisPath = possibleIrisPath3;
            }
            // Reached only when the registry lookup returned null or empty and none of the three
            // install paths exists.
            if (string.IsNullOrEmpty(irisPath))
            {
                if (File.Exists(RoamingSettings.Default.IrisBgPath))
                {
                    irisPath = RoamingSettings.Default.IrisBgPath;
                }
            }
            if (!File.Exists(irisPath))
            {
                // The caller gets an empty string, not null, when nothing is found.
                return string.Empty;
            }
            return irisPath;
        }

        public static string GetIrisTaskFromIrisExe(string irisPath)
        {
            // IrisTask.exe is preferred, then Iris3Task.exe from the same folder; an empty string
            // means neither exists.
            var irisFolder = Path.GetDirectoryName(irisPath);
            var irisTaskPath = Combine(irisFolder, "IrisTask.exe");
            if (File.Exists(irisTaskPath))
            {
                return irisTaskPath;
            }
            // Even if the iris version is the Corema version,
            // this may use Iris3Task.exe
            irisTaskPath = Combine(irisFolder, "Iris3Task.exe");
            if (File.Exists(irisTaskPath))
            {
                return irisTaskPath;
            }            
            return string.Empty;
        }

        /// <summary>
        /// WAS_INSTALLED
        /// </summary>
        public static string GetIrisTaskPath()
        {
            // A settings path, when present, wins over the search in GetIrisPath and is used
            // without checking that it exists; GetIrisTaskFromIrisExe then returns empty if no
            // task executable is beside it.
            if (string.IsNullOrEmpty(RoamingSettings.Default.IrisBgPath))
            {
                var irisPath = GetIrisPath();
                if (File.Exists(irisPath))
                {
                    return GetIrisTaskFromIrisExe(irisPath);
                }
                return string.Empty;
            }
            return GetIrisTaskFromIrisExe(RoamingSettings.Default.IrisBgPath);
        }

        /// <summary>
        /// IrisTask.exe だが、4NX 以降で追加されたバージョンの特徴に依存する
        /// </summary>
        public static string GetIrisTaskCoremaPath()
        {
            // A fixed location that is not checked for existence.
            var coremaTaskPath = Combine(Combine(Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Compositae"), "Iris4"), "IrisTask.exe");
            return coremaTaskPath;
        }

        public static string GetIrisCoremaPath()
        {
            var coremaIrisPath = Combine(Combine(Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Compositae"), "Iris4"), "Iris.exe");
            return coremaIrisPath;
        }

        // iris3 4 corema
        private static (string iris3, string iris4, string corema) GetPossibleIrisFolders()
        {
            // Each element is a full Iris.exe path, not a folder, and GetIrisPath tests each one
            // with File.Exists.
            var programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            var iris3Path = Combine(Combine(Combine(programFilesX86, "Evrinor"), "Iris3"), "Iris.exe");
            var iris4Path = Combine(Combine(Combine(programFilesX86, "Evrinor"), "Iris4"), "Iris.exe");
            var coremaIrisPath = Combine(Combine(Combine(programFilesX86, "Compositae"), "Iris4"), "Iris.exe");
            return (iris3Path, iris4Path, coremaIrisPath);
        }

        /// <summary>
        /// For example, "  My  File.txt " trims to "My  File.txt", becomes "my--file.txt",
        /// collapses to "my-file.txt", and loses the dot to give "my-filetxt".
        /// </summary>
        public static string GetSafeFileName(string name)
        {
            var result = name.Trim();
            result = result.Replace(" ", "-").ToLower();
            if (result.IndexOf("--") > -1)
            {
                // This loops because a single Replace over "a---b" leaves "a--b"; a second pass
                // gives "a-b".
                while (result.IndexOf("--") > -1)
                {
                    result = result.Replace("--", "-");
                }
            }
            // Remove illegals.
            result = System.Text.RegularExpressions.Regex.Replace(result, @"[^a-z0-9\-]", "");
            if (result.Length > 50)
            {
                // A result longer than 50 characters is cut to its first 49.
                result = result.Substring(0, 49);
            }
            // Cutting can leave a trailing hyphen, which is trimmed here.
            var trimChars = new[] { '-', '.' };
            result = result.TrimStart(trimChars);
            result = result.TrimEnd(trimChars);
            return result;
        }
    }
}
