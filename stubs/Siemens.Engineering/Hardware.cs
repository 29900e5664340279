// Stand-in for TIA Portal V14's Openness API (Siemens.Engineering.HW): a device is a folder of the
// project with one device item of the folder's name; it has PLC software when it holds XML documents.
using System.Collections.Generic;
using System.IO;
using Siemens.Engineering.SW;

namespace Siemens.Engineering.HW
{
    public interface ISoftwareContainer
    {
        Software Software { get; }
    }

    public class Device
    {
        internal Device(DirectoryInfo folder)
        {
            DeviceItems = new List<DeviceItem> { new DeviceItem(folder) };
        }

        public IEnumerable<DeviceItem> DeviceItems { get; }
    }

    public class DeviceItem
    {
        private readonly Software software;

        internal DeviceItem(DirectoryInfo folder)
        {
            Name = folder.Name;
            if (folder.GetFiles("*.xml", SearchOption.AllDirectories).Length > 0)
            {
                software = new PlcSoftware(folder);
            }
        }

        public string Name { get; }

        // The software container, or null for an item without software (HMI, drive).
        public T GetService<T>() where T : class
        {
            return software == null ? null : new SoftwareContainer(software) as T;
        }

        private class SoftwareContainer : ISoftwareContainer
        {
            public SoftwareContainer(Software software)
            {
                Software = software;
            }

            public Software Software { get; }
        }
    }
}
