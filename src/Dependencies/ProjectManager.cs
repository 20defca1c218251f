/*
 * Keeps the single current project and the selected branch string, guarding both fields with one
 * lock object. The setters and EditProject update under the lock, then raise ProjectChanged or
 * ProjectItemBranchChanged after releasing it, so handlers run without the lock held. Each mutator
 * catches and logs any exception, including ones thrown by handlers, instead of passing it to the
 * caller.
 */
using System;
using Evvavan.Model.Extensions;
using Evvavan.Model.Project;
using log4net;

namespace Evvavan.Dependencies
{
    /// <summary>
    /// Implementation of <see cref="IProjectManager"/>
    /// </summary>
    public class ProjectManager : IProjectManager
    {
        private readonly ILog logger;
        public event EventHandler ProjectChanged;
        public event EventHandler ProjectItemBranchChanged;

        private EvvavanProject project;

        private string currentProjectItemBranch;

        /// <summary>
        /// Shared by every read and write of project and currentProjectItemBranch.
        /// </summary>
        private object projectLock;

        public ProjectManager()
        {
            logger = LogManager.GetLogger("ProjectManager");
            projectLock = new object();
        }

        public void EditProject(Action<EvvavanProject> edit)
        {
            try
            {
                logger.Debug("Editing project item...");
                lock (projectLock)
                {
                    edit.Invoke(project);
                    // Runs after the callback, so it throws if no project has been set yet; the
                    // catch below then logs it and no event fires. Changes the callback already
                    // made are kept.
                    project.HasChanges = true;
                }
                ProjectChanged?.Invoke(this, EventArgs.Empty);
                logger.Debug("Project item has been edited.");
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "EditProject");
            }
        }

        public EvvavanProject GetProject()
        {
            lock (projectLock)
            {
                return project;
            }
        }

        public string GetCurrentProjectItemBranch()
        {
            lock (projectLock)
            {
                return currentProjectItemBranch;
            }
        }

        public void SetCurrentProjectItemBranch(string branch)
        {
            try
            {
                logger.Debug($"Setting current project item branch to {branch}...");
                lock (projectLock)
                {
                    currentProjectItemBranch = branch;
                }
                // Raised on every call, even when the branch value is unchanged.
                ProjectItemBranchChanged?.Invoke(this, EventArgs.Empty);
                logger.Debug("Project item branch has been changed.");
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "SetCurrentProjectItemBranch");
            }
        }

        public void SetProject(EvvavanProject project)
        {
            try
            {
                logger.Debug("Setting project item...");
                lock (projectLock)
                {
                    // HasChanges is not touched here, unlike in EditProject, and null is accepted.
                    this.project = project;
                }
                ProjectChanged?.Invoke(this, EventArgs.Empty);
                logger.Debug("Project item has been changed.");
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "SetProject");
            }
        }
    }
}
