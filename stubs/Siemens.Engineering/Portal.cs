// Stand-in for TIA Portal V14's Openness API (Siemens.Engineering): the portal, its projects and
// its prompts. TIA Portal can't be run here; a project is a file whose folder holds the devices.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Siemens.Engineering.HW;

namespace Siemens.Engineering
{
    public enum TiaPortalMode
    {
        WithoutUserInterface,
        WithUserInterface
    }

    [Flags]
    public enum ConfirmationChoices
    {
        OK = 1,
        Yes = 4
    }

    public enum ConfirmationResult
    {
        OK = 1,
        Yes = 4
    }

    public enum ExportOptions
    {
        WithDefaults = 1
    }

    public class ConfirmationEventArgs : EventArgs
    {
        internal ConfirmationEventArgs(ConfirmationChoices choices)
        {
            Choices = choices;
        }

        public ConfirmationChoices Choices { get; }
        public ConfirmationResult Result { get; set; }
        public bool IsHandled { get; set; }
    }

    public class TiaPortal : IDisposable
    {
        public TiaPortal(TiaPortalMode mode)
        {
            Projects = new ProjectComposition(this);
        }

        public event EventHandler<ConfirmationEventArgs> Confirmation;
        public event EventHandler Disposed;

        public ProjectComposition Projects { get; }

        // Asks the subscribers; true only when one of them handled the prompt with Yes.
        internal bool ConfirmedYes(ConfirmationChoices choices)
        {
            ConfirmationEventArgs e = new ConfirmationEventArgs(choices);
            Confirmation?.Invoke(this, e);
            return e.IsHandled && e.Result == ConfirmationResult.Yes;
        }

        public void Dispose()
        {
            Disposed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ProjectComposition
    {
        private readonly TiaPortal portal;

        internal ProjectComposition(TiaPortal portal)
        {
            this.portal = portal;
        }

        // The message is in blocks separated by blank lines: a headline, what failed, why.
        public Project Open(string path)
        {
            FileInfo file = new FileInfo(path);
            if (!file.Exists)
            {
                throw new InvalidOperationException("Error when calling Projects.Open.\r\n\r\nThe project " + path + " could not be opened.\r\n\r\nThe file does not exist.\r\n");
            }
            if (!portal.ConfirmedYes(ConfirmationChoices.Yes))
            {
                throw new InvalidOperationException("Error when calling Projects.Open.\r\n\r\nThe project " + path + " was not opened.\r\n\r\nThe prompt to open it was not answered with Yes.\r\n");
            }
            return new Project(file.Directory);
        }
    }

    public class Project
    {
        internal Project(DirectoryInfo folder)
        {
            Devices = folder.GetDirectories().OrderBy(d => d.Name, StringComparer.Ordinal).Select(d => new Device(d)).ToList();
        }

        public IEnumerable<Device> Devices { get; }

        // Nothing is held open: the project's folder is read when the project is opened.
        public void Close()
        {
        }
    }
}
