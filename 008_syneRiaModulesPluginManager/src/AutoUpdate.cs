/*
 * Checks a remote program-status XML against the locally installed modules and downloads and
 * launches a separate updater program. startVersionCheck and startAutoUpdateProgramFetch each run
 * their work on a new thread, and _status guards both, so only one operation runs at a time. The
 * version check stores the two URLs read from the status XML, and the fetch and StartAutoUpdate
 * depend on them, so the check must succeed first. The registered listeners are called on the
 * worker thread once _status is back to Idle.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Net;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using System.Collections;
using System.Reflection;
using System.Threading;
using System.Security.Cryptography;

using syneRia.Modules;
using Calnerix.Xml.XmlObject;

namespace syneRia.Modules.PluginManager {
   public class AutoUpdate {
      public delegate void AutoUpdateCallback(AutoUpdate autoUpdate);

      public enum AutoUpdateError {
         None,
         FetchingProgramStatusFailed,
         ParsingProgramStatusFailed,
         VersionInfoNotFound,
         FetchingAutoUpdateProgramFailed
      }

      public enum AutoUpdateStatus {
         Idle,
         FetchingProgramStatus,
         ParsingProgramStatus,
         FetchingAutoUpdateProgram
      }

      public enum AutoUpdateProgramStatus {
         NoUpdateCompleted,
         NoNewVersion,
         NewVersion
      }


      private static string programStatusFileName = Constants.XmlProgramStatus;
      private static string autoUpdateProgramFileName = Constants.AutoUpdateExe;

      private string _programStatusUrl;
      private string _applicationSpecificationUrl = null;
      private string _autoUpdateUrl = null;
      private AutoUpdateError _error;
      private AutoUpdateStatus _status;
      private AutoUpdateProgramStatus _programStatus;
      private double _currentProgramVersion;
      private XmlBaseElement _programStatusElement;
      private DirectoryInfo _programDirectory;
      private ArrayList _registeredVersionCheckEndListeners;
      private ArrayList _registeredAutoUpdateProgramFetchEndListeners;
      private ArrayList _ignoreIdList;

      public AutoUpdateError Error {
         get { return _error; }
      }

      public AutoUpdateStatus Status {
         get { return _status; }
      }

      public AutoUpdateProgramStatus ProgramStatus {
         get { return _programStatus; }
      }

      public string ApplicationSpecificationUrl {
         get { return _applicationSpecificationUrl; }
      }

      public string ProgramStatusUrl {
         get { return _programStatusUrl; }
         set { _programStatusUrl = value; }
      }

      public FileInfo AutoUpdateProgram {
         get {
            // Returns null until the updater file has been downloaded into the program directory,
            // and StartAutoUpdate relies on that null to refuse to launch.
            FileInfo file = new FileInfo(_programDirectory + "/" + AutoUpdate.autoUpdateProgramFileName);
            if (file.Exists) {
               return file;
            }
            return null;
         }
      }

      public AutoUpdate(string programStatusUrl) {
         _programStatusUrl = programStatusUrl;
         _error = AutoUpdateError.None;
         _status = AutoUpdateStatus.Idle;
         _programStatus = AutoUpdateProgramStatus.NoUpdateCompleted;
         _programDirectory = getProgramDirectory();
         _currentProgramVersion = getCurrentProgramVersion();
         _registeredVersionCheckEndListeners = new ArrayList();
         _registeredAutoUpdateProgramFetchEndListeners = new ArrayList();
         _ignoreIdList = new ArrayList();
      }

      public bool startVersionCheck() {
         // _status is set before the thread starts, so a second call made while the check runs
         // gets false instead of starting a parallel check.
         if (_status == AutoUpdateStatus.Idle) {
            _status = AutoUpdateStatus.FetchingProgramStatus;
            _error = AutoUpdateError.None;
            Trace.WriteLine("AutoUpdate versioncheck started.", "AutoUpdate::startVersionCheck()");
            Thread thread = new Thread(new ThreadStart(this.versionCheck));
            thread.Start();

            return true;
         }
         return false;
      }

      public bool startAutoUpdateProgramFetch() {
         if (_status == AutoUpdateStatus.Idle) {
            _status = AutoUpdateStatus.FetchingAutoUpdateProgram;
            _error = AutoUpdateError.None;

            Trace.WriteLine("AutoUpdate programfetch started.", "AutoUpdate::startAutoUpdateProgramFetch()");
            Thread thread = new Thread(new ThreadStart(this.autoUpdateProgramFetch));
            thread.Start();

            return true;
         }
         return false;
      }

      /// <summary>
      /// Needs a completed version check for the specification URL and a completed fetch for the
      /// updater file. A null URL is passed as an empty quoted value, because escapeArgument turns
      /// null into "". Each argument is written as -name="value" followed by a space.
      /// </summary>
      public bool StartAutoUpdate(string[] waitForShutdown, string language) {
         FileInfo file = AutoUpdateProgram;
         if (_status == AutoUpdateStatus.Idle && file != null) {
            string args = "-autoUpdateApplicationSpecificationUrl=\"" + escapeArgument(_applicationSpecificationUrl) + "\" ";
            if (waitForShutdown != null && waitForShutdown.Length > 0) {
               foreach (string ws in waitForShutdown) {
                  args += "-waitForShutdown=\"" + escapeArgument(ws) + "\" ";
               }
            }

            if (language != null && language.Length > 0) {
               args += "-language=\"" + escapeArgument(language) + "\" ";
            }

            // Add ignore id's
            if (_ignoreIdList.Count > 0) {
               foreach (string id in _ignoreIdList) {
                  args += "-ignoreModuleId=\"" + escapeArgument(id) + "\" ";
               }
            }
            Process.Start(file.FullName, args);
            return true;
         }
         return false;
      }

      /// <summary>
      /// Escapes a value for use inside double quotes on a Windows-style command line. Backslashes
      /// are counted and emitted only once the next character is known: before a quote they are
      /// doubled plus one, so a\"b becomes a\\\"b. Trailing backslashes are doubled so the closing
      /// quote added by the caller stays a quote, so C:\dir\ becomes C:\dir\\.
      /// </summary>
      private static string escapeArgument(string value) {
         if (value == null) {
            return "";
         }
         StringBuilder builder = new StringBuilder();
         int backslashes = 0;
         foreach (char c in value) {
            if (c == '\\') {
               backslashes++;
               continue;
            }
            if (c == '"') {
               builder.Append('\\', backslashes * 2 + 1);
            } else {
               builder.Append('\\', backslashes);
            }
            builder.Append(c);
            backslashes = 0;
         }
         builder.Append('\\', backslashes * 2);
         return builder.ToString();
      }

      public void registerVersionCheckEndListener(AutoUpdateCallback listener) {
         // Delegate equality compares target and method, so the same handler on the same object is
         // stored only once.
         if (listener != null && !_registeredVersionCheckEndListeners.Contains(listener)) {
            _registeredVersionCheckEndListeners.Add(listener);
         }
      }

      public void registerAutoUpdateProgramFetchEndListener(AutoUpdateCallback listener) {
         if (listener != null && !_registeredAutoUpdateProgramFetchEndListeners.Contains(listener)) {
            _registeredAutoUpdateProgramFetchEndListeners.Add(listener);
         }
      }

      public void SetIgnoreIdsList(string[] ids) {
         // ids must not be null, since ArrayList.AddRange throws on null. The list replaces any
         // earlier one instead of extending it.
         _ignoreIdList.Clear();
         _ignoreIdList.AddRange(ids);
      }

      private void onVersionCheckEnd() {
         Trace.WriteLine("Versioncheck end - Error: " + _error + " - Status: " + _programStatus, "AutoUpdate::onVersionCheckEnd()");
         foreach (AutoUpdateCallback listener in _registeredVersionCheckEndListeners) {
            listener(this);
         }
      }

      private void onAutoUpdateProgramFetchEnd() {
         Trace.WriteLine("AutoUpdate programfetch end - Error: " + _error, "AutoUpdate::onAutoUpdateProgramFetchEnd()");
         foreach (AutoUpdateCallback listener in _registeredAutoUpdateProgramFetchEndListeners) {
            listener(this);
         }
      }

      /// <summary>
      /// Runs on the worker thread. Every path ends by setting _status to Idle and notifying the
      /// listeners, and _error stays None only when the XML parsed and every module examined was
      /// checked without failure.
      /// </summary>
      private void versionCheck() {
         XmlTextReader reader = getProgramStatusReader();
         if (reader != null) {
            _status = AutoUpdateStatus.ParsingProgramStatus;
            retrieveProgramStatusElement(reader);
            // Closing the response frees its connection; two left open block every later request to the server.
            reader.Close();
            if (_programStatusElement != null && _programStatusElement.Name == "programStatus") {
               // The URLs are cleared first so that a failed parse cannot leave URLs from an
               // earlier check for the fetch and StartAutoUpdate to use.
               _applicationSpecificationUrl = null;
               _autoUpdateUrl = null;
               try {
                  // An empty child array makes [0] throw, and the empty catch leaves the URL null,
                  // which the check below reports as a parse failure.
                  _applicationSpecificationUrl = _programStatusElement["applicationSpecification"][0]["url"][0].Value;
                  _autoUpdateUrl = _programStatusElement["autoUpdate"][0]["url"][0].Value;
               }
               catch {}
               if (_applicationSpecificationUrl == null || _autoUpdateUrl == null) {
                  _error = AutoUpdateError.ParsingProgramStatusFailed;
               } else {
                  XmlBaseElement[] autoUpdateElements = _programStatusElement["autoUpdate"];
                  if (autoUpdateElements.Length == 0) {
                     _error = AutoUpdateError.ParsingProgramStatusFailed;
                  } else {
                     XmlBaseElement[] moduleElements = _programStatusElement["module"];
                     if (moduleElements == null) {
                        _error = AutoUpdateError.ParsingProgramStatusFailed;
                     } else {
                        bool newVersion = false;

                        int index = 0;
                        // Stops at the first module that needs an update, or as soon as
                        // checkModuleNewVersion has set an error, so later modules are not
                        // examined.
                        while (!newVersion && index < moduleElements.Length && _error == AutoUpdateError.None) {
                           newVersion = checkModuleNewVersion(moduleElements[index++]);
                        }
                        if (newVersion) {
                           _programStatus = AutoUpdateProgramStatus.NewVersion;
                        } else {
                           _programStatus = AutoUpdateProgramStatus.NoNewVersion;
                        }
                     }
                  }
               }
            } else {
               _error = AutoUpdateError.ParsingProgramStatusFailed;
            }
         } else {
            _error = AutoUpdateError.FetchingProgramStatusFailed;
         }
         _status = AutoUpdateStatus.Idle;
         onVersionCheckEnd();
      }

      private XmlTextReader getProgramStatusReader() {
         try {
            // Any failure in the request, the response or reading up to the root element returns
            // null, which versionCheck reports as FetchingProgramStatusFailed.
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(_programStatusUrl);
            req.Method = "GET";
            HttpWebResponse res = (HttpWebResponse)req.GetResponse();

            XmlTextReader reader = new XmlTextReader(res.GetResponseStream());
            // With no resolver, external DTDs and entities are not fetched, and MoveToContent
            // skips the declaration so ReadElement starts at the root element.
            reader.XmlResolver = null;
            reader.WhitespaceHandling = WhitespaceHandling.None;
            reader.MoveToContent();
            return reader;
         }
         catch {
            return null;
         }
      }

      private XmlBaseElement[] getModuleElements() {
         try {
            return _programStatusElement["programStatus"][0]["module"];
         }
         catch {
            return null;
         }
      }

      /// <summary>
      /// Returns true when the module needs an update. Modules on the ignore list are never
      /// flagged. A missing local file always counts as new. Otherwise the first of version,
      /// xmlVersion or md5 present in the element decides, and a module with none of them counts as
      /// current. A malformed element sets ParsingProgramStatusFailed and returns false, which ends
      /// the loop in versionCheck.
      /// </summary>
      private bool checkModuleNewVersion(XmlBaseElement element) {
         try {
            if (!_ignoreIdList.Contains(element["id"][0].Value)) {
               // path and definingModuleFile are appended with no separator, so the XML values
               // must carry their own separators.
               FileInfo definingModule = new FileInfo(getProgramDirectory() + element["path"][0].Value + element["definingModuleFile"][0].Value);
               if (definingModule.Exists == false) {
                  return true;
               }

               // Check version
               XmlBaseElement[] subElements = element["version"];
               if (subElements.Length > 0) {
                  Version onlineVersion = new Version(subElements[0].Value);
                  Version localVersion = getFileVersion(definingModule);
                  if (localVersion == null || onlineVersion > localVersion) {
                     return true;
                  }
                  return false;
               }
               subElements = element["xmlVersion"];
               if (subElements.Length > 0) {
                  Version onlineVersion = new Version(subElements[0].Value);
                  Version localVersion = getXmlFileVersion(definingModule);
                  if (localVersion == null || onlineVersion > localVersion) {
                     return true;
                  }
                  return false;
               }
               subElements = element["md5"];
               if (subElements.Length > 0) {
                  string onlineMd5 = subElements[0].Value;
                  string localMd5 = getMd5Code(definingModule);
                  // The comparison is exact and case-sensitive, so the online value must be
                  // lowercase hex to match getMd5Code.
                  if (onlineMd5 != localMd5) {
                     return true;
                  }
                  return false;
               }
               return false;
            }
            return false;
         }
         catch (FileNotFoundException) {
            return true;
         }
         catch {
            _error = AutoUpdateError.ParsingProgramStatusFailed;
            return false;
         }
      }

      private Version getFileVersion(FileInfo file) {
         try {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(file.FullName);
            // FileVersion can be null for files without version resources, and new Version then
            // throws, so such files return null and count as outdated.
            string versionString = info.FileVersion;
            try {
               return new Version(versionString);
            }
            catch {
               return null;
            }
         }
         catch (FileNotFoundException) {
            return null;
         }
      }

      private Version getXmlFileVersion(FileInfo file) {
         try {
            // Reads the module's own XML file and takes its version child as the local version,
            // and any read or parse error gives null.
            XmlBaseElement element = XmlBaseElement.ReadElement(file.FullName);
            return new Version(element["version"][0].Value);
         }
         catch {
            return null;
         }
      }

      private string getMd5Code(FileInfo file) {
         try {
            MD5 md5 = MD5.Create();
            using (FileStream stream = file.OpenRead()) {
               byte[] hashByteArray = md5.ComputeHash(stream);

               StringBuilder builder = new StringBuilder();
               // Each byte is padded to two hex digits so 0x0A gives "0a" and not "a", which keeps
               // every hash 32 characters long.
               foreach (byte b in hashByteArray) {
                  String s = b.ToString("X");
                  while (s.Length < 2) {
                     s = "0" + s;
                  }
                  builder.Append(s);
               }
               return builder.ToString().ToLower();
            }
         }
         catch {
            return null;
         }
      }

      private void retrieveProgramStatusElement(XmlTextReader reader) {
         try {
            _programStatusElement = XmlBaseElement.ReadElement(reader);
         }
         catch {
            _programStatusElement = null;
         }
      }

      private void autoUpdateProgramFetch() {
         try {
            HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(_autoUpdateUrl);
            webReq.Method = "GET";
            // FileMode.Create overwrites any earlier download. If the program directory does not
            // exist, the bare file name places the file relative to the current directory.
            using (HttpWebResponse webRes = (HttpWebResponse)webReq.GetResponse())
            using (FileStream file = new FileStream((_programDirectory.Exists ? _programDirectory.FullName + "/" : "") + AutoUpdate.autoUpdateProgramFileName, FileMode.Create)) {
               Stream receiveStream = webRes.GetResponseStream();

               byte[] buffer = new byte[512];
               int bytesRead;
               while ((bytesRead = receiveStream.Read(buffer, 0, buffer.Length)) != 0) {
                  file.Write(buffer, 0, bytesRead);
               }

               receiveStream.Close();
               file.Close();
            }

            // Any exception, including a missing _autoUpdateUrl when no version check has
            // succeeded, sets FetchingAutoUpdateProgramFailed instead of reaching the thread.
            _error = AutoUpdateError.None;
         }
         catch {
            _error = AutoUpdateError.FetchingAutoUpdateProgramFailed;
         }

         _status = AutoUpdateStatus.Idle;
         onAutoUpdateProgramFetchEnd();
      }

      private double getCurrentProgramVersion() {
         string currentVersionString = Assembly.GetExecutingAssembly().GetName().Version.ToString();
         int index = currentVersionString.IndexOf('.');
         if (index >= 0) {
            double doubleVersion = 0.0;

            string firstPart = currentVersionString.Substring(0, index);
            try {
               doubleVersion += Int32.Parse(firstPart);
            }
            catch {}

            if (currentVersionString.Length > index + 1) {
               string lastPart = currentVersionString.Substring(index + 1);
               lastPart = "0" + NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + lastPart.Replace(".", "");
               try {
                  doubleVersion += Double.Parse(lastPart);
               }
               catch {}
            }
            return doubleVersion;
         }
         return -1;
      }

      private double getProgramStatusVersion() {
         try {
            string stringVersion = _programStatusElement["lotto.matic"][0]["application"][0]["version"][0].Value;
            // The dots are swapped for the current culture's decimal separator so Double.Parse
            // accepts the text under that culture, and a missing element or bad number gives -1.
            stringVersion = stringVersion.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
            return Double.Parse(stringVersion);
         }
         catch {
            return -1;
         }
      }

      /// <summary>
      /// Resolves the folder of the process's entry executable, not of this assembly. The updater
      /// is stored there, and module paths are resolved from there.
      /// </summary>
      private DirectoryInfo getProgramDirectory() {
         FileInfo file = new FileInfo(Assembly.GetEntryAssembly().Location);
         if (file.Exists) {
            return file.Directory;
         }
         return null;
      }
   }
}
