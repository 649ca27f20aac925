using System;
using System.Xml.XPath;
using System.IO;
using Sage.Configuration;
using Sage.Activation;
using Sage.Xml;

namespace Sage.UI.AppShell
{
    /// <summary>
    /// An abstract class that standardizes the way all task factories are created.
    /// </summary>
    public abstract class TaskFactoryBase : ITaskFactory
    {
        /// <summary>
        /// Null until Initialize runs; CreateTask implementations hand it to the tasks they build.
        /// </summary>
        protected IAppShell _appshell = null;

        /// <summary>
        /// Creates an ITask instance by whatever means is appropriate for derived classes
        /// </summary>
        /// <param name="fileNameAndPath">The name of a task file; in the proper formatting of
        /// the subclass implementing this method</param>
        /// <returns>A created ITask instance</returns>
        /// <exception cref="System.IO.FileNotFoundException">Thrown when a file is not specified</exception>
        /// <remarks>
        /// This method needs to be overridden by each subclass, as each subclass will create tasks differently.
        /// </remarks>
        public abstract ITask CreateTask(string fileNameAndPath);

        /// <summary>
        /// Initializes the task factory with the AppShell instance
        /// </summary>
        /// <param name="appshell">The AppShell instance</param>
        public virtual void Initialize(IAppShell appshell)
        {
            this._appshell = appshell;
        }

        /// <summary>
        /// Creates an ITask instance and wraps it in a task reference named after the file
        /// </summary>
        /// <param name="fileNameAndPath">The name of a task file; in the proper formatting of
        /// the subclass implementing CreateTask</param>
        /// <returns>A task reference to the created ITask instance</returns>
        public virtual ITask CreateTaskReference(string fileNameAndPath)
        {
            ITask task = this.CreateTask(fileNameAndPath);
            // The reference is named after the file without its extension, e.g.
            // "C:\Tasks\Report.lnk" gives "Report".
            ITask taskWrap = this.CreateReferenceWrapper(fileNameAndPath, task);

            return taskWrap;
        }

        protected ITask CreateReferenceWrapper(string fileNameAndPath, ITask task)
        {
            TaskReference taskWrap = new TaskReference(task);
            taskWrap.Name = Path.GetFileNameWithoutExtension(fileNameAndPath);

            return taskWrap;
        }
    }

    /// <summary>
    /// The default task factory to reference for creating tasks.  This factory defers task
    /// creation based on file extenstion to other task factory instances (via the TaskFactory.xml file).
    /// </summary>
    public class FileExtensionTaskFactory : TaskFactoryBase
    {
        private string _taskFactoryFile = null;
        private TypeFactory _typeFactory = null;

        private ITaskFactory MakeFactory(string fileNameAndPath)
        {
            ITaskFactory taskFactory = null;
            // The lowercased extension is the lookup key, e.g. "Sheet.XLS" gives ".xls"; a name
            // without an extension gives an empty key.
            string extension = Path.GetExtension(fileNameAndPath).ToLower();
            try
            {
                // Any failure of the lookup, not only a missing entry, falls back to
                // ExternalTaskFactory.
                taskFactory = (ITaskFactory)_typeFactory.GetLocalObject(extension);
            }
            catch (Exception)
            {
                // No special assembly defined; use our default (and hardcoded) 
                // factory to create this type!
                taskFactory = new ExternalTaskFactory();
            }
            // A fresh factory is built and initialized on every call; nothing is cached between
            // files.
            taskFactory.Initialize(_appshell);
            return taskFactory;
        }

        /// <summary>
        /// Initializes the task factory
        /// </summary>
        /// <param name="appshell">AppShell instane</param>
        /// <remarks>
        /// The assembly specified in the Task Factory config is selected based on file type specified in the 
        /// Task Factory config.  This config defines what classes are responsible for creating what file 
        /// types.  Hence, overriding the Initialize() method is necessary to make sure the internal task
        /// factory can create task factory instances.
        /// </remarks>
        public override void Initialize(IAppShell appshell)
        {
            // Unlike the base, this loads the configuration here, so a missing or malformed
            // TaskFactory.xml fails at Initialize, not at CreateTask.
            _appshell = appshell;
            // A shared path resolving to "D:\Shared" gives "D:\Shared\Application Shell\Task
            // Factories\TaskFactory.xml".
            _taskFactoryFile = string.Format("{0}\\Application Shell\\Task Factories\\TaskFactory.xml",
                PathRegistrar.ResolveUrl((string)_appshell.ApplicationInfo.GetPropertyValue("BaseSharedConfigPath")));
            _typeFactory = new TypeFactory(new TypeReader(new XPathDocument(_taskFactoryFile).CreateNavigator()));
        }

        public override ITask CreateTask(string fileNameAndPath)
        {
            ITaskFactory taskFactory = this.MakeFactory(fileNameAndPath);
            ITask task = taskFactory.CreateTask(fileNameAndPath);
            return task;
        }

        /// <summary>
        /// Delegating the reference as well lets each sub-factory apply its own naming rule instead
        /// of the base one.
        /// </summary>
        public override ITask CreateTaskReference(string fileNameAndPath)
        {
            ITaskFactory taskFactory = this.MakeFactory(fileNameAndPath);
            ITask task = taskFactory.CreateTaskReference(fileNameAndPath);
            return task;
        }
    }

    /// <summary>
    /// A hardcoded task factory that creates ExternalTask instances
    /// </summary>
    public class ExternalTaskFactory : TaskFactoryBase
    {
        public override ITask CreateTask(string fileNameAndPath)
        {
            ExternalTask task = new ExternalTask();
            task.Initialize(_appshell, fileNameAndPath, null);
            return task;
        }
    }

    /// <summary>
    /// A hardcoded task factory that creates WebLinkTask instances
    /// </summary>
    public class WebFileTaskFactory : TaskFactoryBase
    {
        public override ITask CreateTask(string fileNameAndPath)
        {
            SDIDocumentWindowTask task = new WebLinkTask();
            task.Initialize(this._appshell, fileNameAndPath);
            return task;
        }

        public override ITask CreateTaskReference(string fileNameAndPath)
        {
            TaskReference task = new TaskReference(this.CreateTask(fileNameAndPath));
            // Unlike the base wrapper, the name keeps the extension: "news.htm" stays "news.htm".
            task.Name = Path.GetFileName(fileNameAndPath);
            return task;
        }
    }

    /// <summary>
    /// A hardcoded task factory that creates UrlTask instances
    /// </summary>
    public class UrlTaskFactory : TaskFactoryBase
    {
        /// <summary>
        /// Creates a task based on the specified URL file
        /// </summary>
        /// <param name="fileNameAndPath">Name of a .url file</param>
        /// <returns>An ITask instance, or null when the file holds no URL line</returns>
        /// <remarks>
        /// The format of a URL file is:
        /// [InternetShortcut]
        /// URL=someURL
        /// If other properties are included, there are ignored based on the current specifications
        /// for creating URL task files.
        /// </remarks>
        public override ITask CreateTask(string fileNameAndPath)
        {
            WebLinkTask task = null;
            using (TextReader reader = new StreamReader(fileNameAndPath))
            {
                // Peek returns -1 at end of stream; an empty file, or one with no URL line, yields
                // null.
                while (reader.Peek() != -1)
                {
                    string line = reader.ReadLine();
                    if (line.ToLower().StartsWith("url="))
                    {
                        // Four characters is the length of the "url=" prefix.
                        string url = line.Remove(0,4);
                        task = new WebLinkTask();
                        task.Initialize(_appshell, url);
                        break;
                    }
                }
            }
            // A null result reaching CreateTaskReference makes the TaskReference constructor throw
            // ArgumentNullException.
            return task;
        }
    }

    /// <summary>
    /// A hardcoded task factory that creates ShellLinkTask instances
    /// </summary>
    public class ShellLinkTaskFactory : TaskFactoryBase
    {
        public override ITask CreateTask(string linkFile)
        {
            ShellLinkTask task = new ShellLinkTask();
            task.Initialize(_appshell, linkFile, null);
            return task;
        }

        public override ITask CreateTaskReference(string linkFile)
        {
            ITask task = this.CreateTask(linkFile);
            // The base wrapper names the reference without the extension.
            return base.CreateReferenceWrapper(linkFile, task);
        }
    }
}
