/*
 * Receives task start and finish notices, adds and removes progress bindings, including
 * sub-progress under a parent, and turns an exception into text.
 */
using System;

namespace MobileClientLayer.TaskScheduling
{
    public interface ITaskManagerCallback
    {
        void TaskStarted(ProgressTask task);
        void TaskFinished(ProgressTask task);

        void AddProgress(ProgressBinding progress);
        void AddSubProgress(ProgressBinding progress, ProgressBinding parentProgress);
        void RemoveProgress(ProgressBinding progress);
        void RemoveSubprogress(ProgressBinding progress);
        string GetExceptionText(Exception ex);
    }
}
