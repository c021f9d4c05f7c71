using System;
using MobileApp.Logging;
using MobileApp.Utils.Exception;
using MobileClientLayer.TaskScheduling;

namespace MobileApp.Callbacks
{
    /// <summary>
    /// Hears of the client layer's background tasks. The app shows no task progress, so progress
    /// reports are not kept; errors a task collected are written to the log when it finishes.
    /// </summary>
    public class TaskManagerCallback : ITaskManagerCallback
    {
        public void TaskStarted(ProgressTask task)
        {
        }

        public void TaskFinished(ProgressTask task)
        {
            foreach (var error in task.Protocol.Errors)
            {
                CrossLoggingService.Current.Error(error.Exception, $"Task error ({error.ActionName}, {error.ItemName})");
            }
        }

        public void AddProgress(ProgressBinding progress)
        {
        }

        public void AddSubProgress(ProgressBinding progress, ProgressBinding parentProgress)
        {
        }

        public void RemoveProgress(ProgressBinding progress)
        {
        }

        public void RemoveSubprogress(ProgressBinding progress)
        {
        }

        public string GetExceptionText(Exception ex) => ExceptionHelper.GetExceptionText(ex);
    }
}
