/*
 * Contract for holding the current project and a selected branch string, with callback-based
 * editing and events that signal when either one changes.
 */
using System;
using Evvavan.Model.Project;

namespace Evvavan.Dependencies
{
    public interface IProjectManager
    {
        event EventHandler ProjectChanged;
        event EventHandler ProjectItemBranchChanged;
        EvvavanProject GetProject();
        void EditProject(Action<EvvavanProject> edit);
        void SetProject(EvvavanProject project);
        string GetCurrentProjectItemBranch();
        void SetCurrentProjectItemBranch(string branch);
    }
}
