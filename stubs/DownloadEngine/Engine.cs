// Stand-in for the peer-to-peer download engine that the client's DownloadServer drives, written
// for this project. It keeps the engine's interface (Download\Setting.ini, the metafiles of MetDir,
// the game folders of ContentDir, the result codes) but has no peers and no tracker: each file that
// a metafile lists is fetched over HTTP from the file host that the ini names, as the client's
// logged-in user (its session cookies), with HTTP Range so a suspended or broken download goes on
// where it stopped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace DownloadEngine
{
    /// <summary>
    /// The result codes that the engine returns: the numbers of the client's
    /// seldanix.Download.ResultStatus, mirrored here because the engine can't reference the client.
    /// </summary>
    public static class Result
    {
        public const int ERR_SUCCESS = 0;
        public const int ERR_ARGUMENT = -2;
        public const int ERR_RECV = -8;
        public const int ERR_FILE = -15;
        public const int ERR_CHECKSHA = -18;
        public const int ERR_METAPARSE = -19;
    }

    public enum TaskState
    {
        Running,
        Suspended,
        Finished,
        Failed
    }

    /// <summary>
    /// One task's progress: bytes done and in all, bytes a second, its state and (once it has
    /// ended) its result code.
    /// </summary>
    public class TaskInfo
    {
        public long DoneBytes;
        public long TotalBytes;
        public long Speed;
        public TaskState State;
        public int Result;
    }

    public class Engine
    {
        private string m_serverUrl;
        private string m_metDir;
        private string m_contentDir;
        private CookieContainer m_session;
        private readonly Dictionary<string, DownloadTask> m_tasks = new Dictionary<string, DownloadTask>();

        /// <summary>
        /// Reads [Network] ServerAddr, ServerPort, MetDir and ContentDir of the ini; the file host
        /// is asked with the session's cookies.
        /// </summary>
        public int init(string iniPath, CookieContainer session)
        {
            m_session = session;
            if (!File.Exists(iniPath)) return Result.ERR_FILE;
            Dictionary<string, string> network = readSection(iniPath, "Network");
            string addr, port;
            if (!network.TryGetValue("serveraddr", out addr) || !network.TryGetValue("serverport", out port)
                || !network.TryGetValue("metdir", out m_metDir) || !network.TryGetValue("contentdir", out m_contentDir))
            {
                return Result.ERR_ARGUMENT;
            }
            m_serverUrl = "http://" + addr + ":" + port + "/files/";
            return Result.ERR_SUCCESS;
        }

        private static Dictionary<string, string> readSection(string iniPath, string section)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            bool inSection = false;
            foreach (string raw in File.ReadAllLines(iniPath))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("["))
                {
                    inSection = string.Equals(line.Trim('[', ']'), section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && eq > 0)
                {
                    values[line.Substring(0, eq).Trim().ToLowerInvariant()] = line.Substring(eq + 1).Trim();
                }
            }
            return values;
        }

        private string contentDir(string folderName)
        {
            return Path.Combine(m_contentDir, folderName);
        }

        /// <summary>
        /// Starts (or, when suspended, only registers) the download of the metafile's files (a name
        /// in MetDir) into ContentDir\folderName, counting what is already there as done.
        /// </summary>
        public int addTask(string taskId, string metaName, string folderName, bool suspended)
        {
            if (m_serverUrl == null || taskId == null) return Result.ERR_ARGUMENT;
            MetaFile meta;
            int result = readMeta(metaName, out meta);
            if (result != Result.ERR_SUCCESS) return result;
            removeTask(taskId);
            DownloadTask task = new DownloadTask(meta, contentDir(folderName), m_serverUrl, m_session);
            lock (m_tasks)
            {
                m_tasks[taskId] = task;
            }
            if (!suspended) task.start();
            return Result.ERR_SUCCESS;
        }

        private int readMeta(string metaName, out MetaFile meta)
        {
            meta = null;
            string path = Path.Combine(m_metDir ?? "", metaName ?? "");
            if (m_metDir == null || !File.Exists(path)) return Result.ERR_FILE;
            meta = MetaFile.Parse(File.ReadAllText(path));
            return meta == null ? Result.ERR_METAPARSE : Result.ERR_SUCCESS;
        }

        private DownloadTask find(string taskId)
        {
            lock (m_tasks)
            {
                DownloadTask task;
                return taskId != null && m_tasks.TryGetValue(taskId, out task) ? task : null;
            }
        }

        public int suspendTask(string taskId)
        {
            DownloadTask task = find(taskId);
            if (task == null) return Result.ERR_ARGUMENT;
            task.suspend();
            return Result.ERR_SUCCESS;
        }

        public int resumeTask(string taskId)
        {
            DownloadTask task = find(taskId);
            if (task == null) return Result.ERR_ARGUMENT;
            task.start();
            return Result.ERR_SUCCESS;
        }

        /// <summary>
        /// Stops and forgets the task; its files stay.
        /// </summary>
        public int removeTask(string taskId)
        {
            DownloadTask task = find(taskId);
            if (task == null) return Result.ERR_ARGUMENT;
            task.suspend();
            lock (m_tasks)
            {
                m_tasks.Remove(taskId);
            }
            return Result.ERR_SUCCESS;
        }

        /// <summary>
        /// The task's progress, or null for an unknown task.
        /// </summary>
        public TaskInfo queryTask(string taskId)
        {
            DownloadTask task = find(taskId);
            return task == null ? null : task.query();
        }

        /// <summary>
        /// Checks the files of ContentDir\folderName against the metafile: ERR_FILE when one is
        /// missing, ERR_CHECKSHA when one differs.
        /// </summary>
        public int checkFiles(string metaName, string folderName)
        {
            MetaFile meta;
            int result = readMeta(metaName, out meta);
            return result != Result.ERR_SUCCESS ? result : DownloadTask.verify(meta, contentDir(folderName));
        }

        public void destroy()
        {
            List<string> ids;
            lock (m_tasks)
            {
                ids = new List<string>(m_tasks.Keys);
            }
            foreach (string id in ids)
            {
                removeTask(id);
            }
        }
    }

    internal class DownloadTask
    {
        private const string PART = ".part";
        // Shorter than the client's one-second poll, so each poll gets a fresh speed.
        private const double SPEED_SPAN = 0.5;
        private readonly MetaFile m_meta;
        private readonly string m_dir;
        private readonly string m_url;
        private readonly CookieContainer m_session;
        private readonly object m_lock = new object();
        private Thread m_thread;
        private volatile bool m_stop;
        private long m_done;
        // The files that the last count found in place and whole, which fetch skips.
        private readonly HashSet<MetaFile.Entry> m_doneFiles = new HashSet<MetaFile.Entry>();
        private TaskState m_state = TaskState.Suspended;
        private int m_result = Result.ERR_SUCCESS;
        private long m_speedBytes;
        private DateTime m_speedTime = DateTime.Now;
        private long m_speed;

        public DownloadTask(MetaFile meta, string dir, string serverUrl, CookieContainer session)
        {
            m_meta = meta;
            m_session = session;
            m_dir = dir;
            m_url = serverUrl + Uri.EscapeDataString(meta.GameId) + "/" + meta.PatchVer + "/";
            m_done = countDone();
            m_speedBytes = m_done;
        }

        private static string localPath(string dir, MetaFile.Entry entry)
        {
            return Path.Combine(dir, entry.Path.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Files in place whose size and SHA-1 are the metafile's, and the partial files, count as
        /// done.
        /// </summary>
        private long countDone()
        {
            long done = 0;
            m_doneFiles.Clear();
            foreach (MetaFile.Entry entry in m_meta.Files)
            {
                FileInfo file = new FileInfo(localPath(m_dir, entry));
                FileInfo part = new FileInfo(file.FullName + PART);
                bool whole = file.Exists && file.Length == entry.Size && MetaFile.Sha1Of(file.FullName) == entry.Sha1;
                if (whole)
                {
                    m_doneFiles.Add(entry);
                }
                done += whole ? entry.Size : part.Exists ? Math.Min(part.Length, entry.Size) : 0;
            }
            return done;
        }

        public void start()
        {
            lock (m_lock)
            {
                if (m_state == TaskState.Running || m_state == TaskState.Finished) return;
                m_stop = false;
                m_state = TaskState.Running;
                m_result = Result.ERR_SUCCESS;
                m_thread = new Thread(run) { IsBackground = true };
                m_thread.Start();
            }
        }

        /// <summary>
        /// Returns once the worker has stopped, so nothing more is written afterwards.
        /// </summary>
        public void suspend()
        {
            Thread thread;
            lock (m_lock)
            {
                thread = m_thread;
                m_stop = true;
            }
            if (thread != null) thread.Join();
            lock (m_lock)
            {
                if (m_state == TaskState.Running) m_state = TaskState.Suspended;
            }
        }

        public TaskInfo query()
        {
            lock (m_lock)
            {
                long done = Interlocked.Read(ref m_done);
                double seconds = (DateTime.Now - m_speedTime).TotalSeconds;
                if (m_state != TaskState.Running)
                {
                    m_speed = 0;
                }
                else if (seconds >= SPEED_SPAN)
                {
                    m_speed = (long)((done - m_speedBytes) / seconds);
                }
                if (seconds >= SPEED_SPAN || m_state != TaskState.Running)
                {
                    m_speedBytes = done;
                    m_speedTime = DateTime.Now;
                }
                return new TaskInfo { DoneBytes = done, TotalBytes = m_meta.TotalSize, Speed = m_speed, State = m_state, Result = m_result };
            }
        }

        private void run()
        {
            int result;
            try
            {
                Interlocked.Exchange(ref m_done, countDone());
                foreach (MetaFile.Entry entry in m_meta.Files)
                {
                    if (!fetch(entry)) return;
                }
                result = verify(m_meta, m_dir);
            }
            catch (WebException)
            {
                result = Result.ERR_RECV;
            }
            catch (IOException)
            {
                result = Result.ERR_FILE;
            }
            catch (UnauthorizedAccessException)
            {
                result = Result.ERR_FILE;
            }
            lock (m_lock)
            {
                m_result = result;
                m_state = result == Result.ERR_SUCCESS ? TaskState.Finished : TaskState.Failed;
                m_thread = null;
            }
        }

        /// <summary>
        /// Fetches the rest of one file into its partial file, then puts it in place; false once
        /// the task is told to stop.
        /// </summary>
        private bool fetch(MetaFile.Entry entry)
        {
            string path = localPath(m_dir, entry);
            if (m_doneFiles.Contains(entry)) return true;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream part = new FileStream(path + PART, FileMode.OpenOrCreate, FileAccess.Write))
            {
                if (part.Length > entry.Size)
                {
                    Interlocked.Add(ref m_done, entry.Size - part.Length);
                    part.SetLength(0);
                }
                part.Seek(0, SeekOrigin.End);
                if (part.Length < entry.Size)
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_url + string.Join("/", Array.ConvertAll(entry.Path.Split('/'), Uri.EscapeDataString)));
                    request.Proxy = null;
                    request.CookieContainer = m_session;
                    if (part.Length > 0) request.AddRange(part.Length);
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    using (Stream input = response.GetResponseStream())
                    {
                        if (response.StatusCode != HttpStatusCode.PartialContent && part.Length > 0)
                        {
                            // The host sent the whole file: start this one again.
                            Interlocked.Add(ref m_done, -part.Length);
                            part.SetLength(0);
                        }
                        byte[] buffer = new byte[16 * 1024];
                        int read;
                        while (!m_stop && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            part.Write(buffer, 0, read);
                            Interlocked.Add(ref m_done, read);
                        }
                        if (!m_stop && part.Length != entry.Size) throw new WebException("incomplete: " + entry.Path);
                    }
                }
            }
            if (m_stop) return false;
            File.Delete(path);
            File.Move(path + PART, path);
            return true;
        }

        public static int verify(MetaFile meta, string dir)
        {
            foreach (MetaFile.Entry entry in meta.Files)
            {
                string path = localPath(dir, entry);
                if (!File.Exists(path)) return Result.ERR_FILE;
                if (new FileInfo(path).Length != entry.Size || MetaFile.Sha1Of(path) != entry.Sha1) return Result.ERR_CHECKSHA;
            }
            return Result.ERR_SUCCESS;
        }
    }
}
