/*
 * Runs work as background tasks and tracks it. TaskManager wraps a TaskStartInfo in a ProgressTask
 * and returns an unstarted Task. When that Task runs, it registers itself, builds a root
 * TaskProgressNode and passes it to the start action. Run and Foreach calls on a node time each
 * step, show its label and counters through a ProgressBinding, and add errors and logs to the
 * task's TaskProtocol. Nested work gets child nodes whose bindings are registered under the
 * parent's binding, and all registration and removal goes to the ITaskManagerCallback.
 */
using System;
using MobileClientLayer.TaskScheduling;
using System.Collections.Generic;
using AlleRo;
using System.Threading.Tasks;
using System.Dynamic;

namespace MobileClientLayer.TaskScheduling
{
    public class ProgressTask
    {
        internal readonly TaskManager TaskManager;
        private readonly TaskStartInfo _taskStartInfo;
        public Guid TaskId;
        public TaskProtocol Protocol;
        public TaskProgressNode ProgressNode;
        
        internal ProgressTask(TaskManager taskManager, TaskStartInfo startInfo)
        {
            this.TaskManager = taskManager; 
            TaskId = Guid.NewGuid();
            this.Protocol = new TaskProtocol();
            // With no start info, a blank TaskStartInfo is used, so Action and FinishedAction are
            // whatever its defaults are.
            this._taskStartInfo = startInfo ?? new TaskStartInfo();
        }

        
        /// <summary>
        /// The returned Task is not started; the caller must start it, as TaskManager.StartTask
        /// does.
        /// </summary>
        internal Task ToTask()
        {
            return new Task(()=>
            {
                try
                {
                    // Registration happens inside the task body, so the task only counts as
                    // running once a thread actually executes it, not when it is created.
                    this.TaskManager.TaskStarted(this);
                    ProgressNode = new TaskProgressNode(this, null);
                    try
                    {
                        _taskStartInfo.Action(ProgressNode);
                    }
                    catch (Exception ex)
                    {
                        // An exception escaping the start action is recorded with no action or
                        // item name and a zero duration, because its start time is unknown at this
                        // level.
                        DateTime now = DateTime.UtcNow;
                        Protocol.Errors.Add(new TaskError()
                        {
                            ActionName = null,
                            StartTimeUtc = now,
                            EndTimeUtc = now,
                            Exception = ex,
                            ItemName = null
                        });
                    }
                    finally
                    {
                        // TaskFinished reaches the callback before the root binding is removed,
                        // and FinishedAction runs last, when Protocol already holds every error
                        // and log.
                        this.TaskManager.TaskFinished(this);
                        ProgressNode?.Destroy();
                        _taskStartInfo.FinishedAction(this);
                    }
                }
                catch (Exception ex)
                {

                }
            });
        }

        internal string GetExceptionText(Exception ex)
        {
            // The text comes from the ITaskManagerCallback through TaskManager.
            return TaskManager.GetExceptionText(ex);
        }
    }

    public class TaskBehaviour
    {

    }

    public class TaskManager
    {
        /// <summary>
        /// Touched from every running task's thread, so every access locks on the dictionary
        /// itself.
        /// </summary>
        private readonly Dictionary<Guid, ProgressTask> _runningTasks;
        private readonly ITaskManagerCallback _callback;
        public TaskManager(ITaskManagerCallback callback)
        {
            _runningTasks = new Dictionary<Guid, ProgressTask>();
            this._callback = callback;
        }

        public Task CreateTask(TaskStartInfo startInfo)
        {
            // The ProgressTask itself is not returned; callers see only the Task wrapping its
            // body.
            return new ProgressTask(this, startInfo).ToTask();
        }

        public Task StartTask(TaskStartInfo startInfo)
        {
            Task task = CreateTask(startInfo);
            task.Start();
            return task;
        }

        internal void TaskStarted(ProgressTask task)
        {
            lock (_runningTasks)
            {
                _runningTasks.Add(task.TaskId, task);
            }
            // The callback is called outside the lock, so a slow callback does not block other
            // tasks from registering or finishing.
            _callback.TaskStarted(task);
        }

        internal void TaskFinished(ProgressTask task)
        {
            lock (_runningTasks)
            {
                // A task whose id was never registered is skipped silently, but the callback is
                // still told that it finished.
                if (_runningTasks.ContainsKey(task.TaskId))
                {
                    _runningTasks.Remove(task.TaskId);
                }
            }

            _callback.TaskFinished(task);
        }
        #region Progress handling 
        internal void AddProgress(ProgressBinding progress)
        {
            this._callback.AddProgress(progress);
        }

        internal void AddSubProgress(ProgressBinding progress, ProgressBinding parentProgress)
        {
            this._callback.AddSubProgress(progress, parentProgress);
        }

        internal void RemoveProgress(ProgressBinding progress)
        {
            this._callback.RemoveProgress(progress);
        }

        internal void RemoveSubprogress(ProgressBinding progress)
        {
            this._callback.RemoveSubprogress(progress);
        }

        #endregion
        internal string GetExceptionText(Exception ex)
        {
            return _callback.GetExceptionText(ex);
        }
    }

    public class ProgressBinding
    {
        public bool ShowProgress { get; set; }
        public bool IsIndeterminate { get; set; }
        public string Info { get; set; }
        /// <summary>
        /// Foreach sets this to the zero-based index of the item being processed. With three items
        /// it takes the values 0, 1 and 2 while MaxValue is 3, so it never reaches MaxValue.
        /// </summary>
        public int CurrentValue { get; set; }
        public int MaxValue { get; set; }

    }

    public class TaskProgressNode
    {
        private readonly ProgressTask _progressTask;
        private readonly TaskProgressNode _parentProgressNode;
 
        internal ProgressBinding ProgressBinding;
        /// <summary>
        /// A node without a parent registers its binding as a top-level progress, and a node with a
        /// parent registers it as a sub-progress under the parent's binding. Destroy later removes
        /// it in the matching way.
        /// </summary>
        public TaskProgressNode(ProgressTask task, TaskProgressNode parentProgressNode)
        {
            this._parentProgressNode = parentProgressNode;
            _progressTask = task;
            this.ProgressBinding = new ProgressBinding(){ ShowProgress = false };
            if (_parentProgressNode == null)
            {
                this._progressTask.TaskManager.AddProgress(this.ProgressBinding);
            }
            else
            {
                this._progressTask.TaskManager.AddSubProgress(this.ProgressBinding, _parentProgressNode.ProgressBinding);
            }
        }

        private TaskProgressNode CreateSubprogress()
        {
            return new TaskProgressNode(this._progressTask, this);
        }

        /// <summary>
        /// Each item runs through RunInternal with the same behaviour. If HandleException is false,
        /// the first failing item is recorded and rethrown, which ends the loop. If it is true,
        /// every failure is recorded and the loop continues. An empty list sets MaxValue to 0 and
        /// leaves Info unchanged.
        /// </summary>
        public void Foreach<T>(IList<T> items, Action<T> loopAction, LoopBehaviour loopBehavior) where T : IBaseNamedObject
        {
            ProgressBinding.ShowProgress = loopBehavior.ShowProgress;
            // Unlike RunInternalAction, this shows a determinate bar driven by CurrentValue and
            // MaxValue.
            ProgressBinding.IsIndeterminate = false;
            ProgressBinding.MaxValue = items.Count;
            for (int i = 0; i < items.Count; i++)
            {
                ProgressBinding.CurrentValue = i;
                T item = items[i];
                string dataName = GetDataName(item);
                RunInternal(() =>
                {
                    loopAction.Invoke(item);
                }, loopBehavior, dataName);

            }
        }

        /// <summary>
        /// One child node is shared by every item's action. It is removed in the finally block even
        /// when a rethrown exception ends the loop.
        /// </summary>
        public void Foreach<T>(IList<T> items, Action<T, TaskProgressNode> loopAction, LoopBehaviour loopBehavior) where T : IBaseNamedObject
        {
            TaskProgressNode subProgressNode = CreateSubprogress();
            try
            {
                Foreach<T>(items, (x) => { loopAction.Invoke(x, subProgressNode); }, loopBehavior);
            }
            finally
            {
                subProgressNode?.Destroy();
            }
        }

        /// <summary>
        /// The item's DataName becomes part of the progress text and the item name in errors and
        /// logs.
        /// </summary>
        public void Run<T>(Action action, T item, RunBehaviour runBehaviour) where T : IBaseNamedObject
        {
            string dataName = GetDataName(item);
            RunInternalAction(action, runBehaviour, dataName);
        }

        public void Run<T> (Action<TaskProgressNode> action, T item, RunBehaviour runBehaviour) where T : IBaseNamedObject
        {
            TaskProgressNode subProgressNode = CreateSubprogress();
            try
            {
                // If the inner action fails and HandleException is false, the exception is
                // recorded again at each enclosing Run or Foreach level. Finally it is recorded
                // once more with null names by the task body in ProgressTask.
                Run<T>(() => { action.Invoke(subProgressNode); }, item, runBehaviour);
            }
            finally
            {
                subProgressNode?.Destroy();
            }
        }

        public void Run(Action action, RunBehaviour runBehaviour)
        {
            // A null item name makes the progress text the ActionName alone.
            RunInternalAction(action, runBehaviour, null);
        }

        public void Run(Action<TaskProgressNode> action, RunBehaviour runBehaviour)
        {
            TaskProgressNode subProgressNode = CreateSubprogress();
            try
            {
                Run(() => { action.Invoke(subProgressNode); }, runBehaviour);
            }
            finally
            {
                subProgressNode?.Destroy();
            }

        }

        private string GetDataName(IBaseNamedObject namedObject)
        {
            // When DataName throws, the empty string is kept. GetProgressInfo then yields text
            // like "Sync : " rather than just "Sync".
            string result = "";
            try
            {
                result = namedObject.DataName();
            }
            catch (Exception ex)
            {

            }
            return result;
        }
        
        private void RunInternalAction(Action action, RunBehaviour runBehaviour, string itemName) 
        {
            // Run calls switch the binding to indeterminate because they have no item count.
            ProgressBinding.ShowProgress = runBehaviour.ShowProgress;
            ProgressBinding.IsIndeterminate = true;
            RunInternal(action, runBehaviour, itemName);
        }

        private void RunInternal(Action action, RunBehaviour runBehaviour, string itemName)
        {
            ProgressBinding.Info = GetProgressInfo(runBehaviour, itemName);
            DateTime startTime = DateTime.UtcNow;
            Exception exception = null;

            try
            {
                // The start time is taken before the action, so the recorded duration covers only
                // the action itself.
                action();
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            DateTime endTime = DateTime.UtcNow;
            if (exception != null)
            {
                TaskError error = new TaskError()
                {
                    ActionName = runBehaviour.ActionName,
                    StartTimeUtc = startTime,
                    EndTimeUtc = endTime,
                    ItemName = itemName,
                    Exception = exception
                };
                CreateError(error);
            }

            // A log is written whether the action succeeded or failed, so a failure with CreateLog
            // set leaves both an error and a log entry.
            if (runBehaviour.CreateLog)
            {
                TaskLog log = new TaskLog()
                {
                    ActionName = runBehaviour.ActionName,
                    StartTimeUtc = startTime,
                    EndTimeUtc = endTime,
                    ItemName = itemName
                };
                CreateLog(log);
            }

            // The error is already in the protocol before it is rethrown, so callers catching it
            // do not need to record it again.
            if (!runBehaviour.HandleException && exception != null)
                throw exception;

        }

        /// <summary>
        /// For example, ActionName "Sync" with dataName "Item1" gives "Sync : Item1", and with a
        /// null dataName gives "Sync".
        /// </summary>
        private string GetProgressInfo(RunBehaviour runBehaviour, string dataName)
        {
            if (dataName == null)
            {
                return runBehaviour.ActionName;
            }
            else
            {
                return runBehaviour.ActionName + " : " + dataName;
            }

        }

        /// <summary>
        /// This must mirror the constructor: a root node removes a top-level progress, and a child
        /// node removes a sub-progress.
        /// </summary>
        internal void Destroy()
        {
            if (_parentProgressNode == null)
            {
                this._progressTask.TaskManager.RemoveProgress(this.ProgressBinding);
            }
            else
            {
                this._progressTask.TaskManager.RemoveSubprogress(this.ProgressBinding);
            }
        }

        private void CreateLog(TaskLog log)
        {
            _progressTask.Protocol.Logs.Add(log);
        }

        private void CreateError(TaskError error)
        {
            _progressTask.Protocol.Errors.Add(error);
        }

        private string GetExceptionText(Exception ex)
        {
            return _progressTask.GetExceptionText(ex);
        }
    }

    public class RunBehaviour
    {
        /// <summary>
        /// If true, RunInternal records the exception and carries on. If false, it records the
        /// exception and then rethrows it to the caller.
        /// </summary>
        public bool HandleException;
        public bool ShowProgress;
        /// <summary>
        /// If true, one TaskLog with timings is added per RunInternal call.
        /// </summary>
        public bool CreateLog;
        /// <summary>
        /// Used as the progress label and as ActionName in each error and log.
        /// </summary>
        public string ActionName;

    }

    public class LoopBehaviour : RunBehaviour
    { }

    public class TaskProtocol
    {
        /// <summary>
        /// These lists are filled by the task's nodes and by the task body. FinishedAction receives
        /// them complete.
        /// </summary>
        public List<TaskError> Errors;
        public List<TaskLog> Logs;
        public TaskProtocol()
        {
            Errors = new List<TaskError>();
            Logs = new List<TaskLog>();
        }
    }

    public class TaskAction
    {
        public string ItemName;
        public string ActionName;
        /// <summary>
        /// StartTimeUtc and EndTimeUtc are taken from DateTime.UtcNow around the action.
        /// </summary>
        public DateTime StartTimeUtc;
        public DateTime EndTimeUtc;
    }

    public class TaskLog: TaskAction
    {
    }

    public class TaskError: TaskAction
    {
        public Exception Exception;
    }

    public class TaskStartInfo
    {
        public string TaskName { get; set; }
        /// <summary>
        /// Invoked on the task's thread with the root progress node. Exceptions it lets escape are
        /// recorded as task errors.
        /// </summary>
        public Action<TaskProgressNode> Action { get; set; }
        /// <summary>
        /// Runs after the task is unregistered and its root progress is removed, whether or not
        /// Action threw.
        /// </summary>
        public Action<ProgressTask> FinishedAction { get; set; }
        public bool ShowNotificationOnFinish { get; set; }
    }
}
