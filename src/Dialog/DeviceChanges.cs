using System.Collections.Generic;
using System.Linq;
using soldaNix.Classes;

namespace soldaNix.Dialog
{
    /// <summary>
    /// Changes made for the device that wait for the next upload, by DeviceDataUploadTypes.
    /// </summary>
    public class DeviceChanges
    {
        public static DeviceChanges Instance { get; } = new DeviceChanges();

        private readonly List<(int Type, string Description)> changes = new List<(int Type, string Description)>();

        public void AddDeviceChange(int uploadType, string description)
        {
            changes.Add((uploadType, description));
        }

        public List<string> GetDeviceChanges(int uploadType)
        {
            return changes.Where(c => c.Type == uploadType).Select(c => c.Description).ToList();
        }

        /// <summary>
        /// Forgets the changes of one type; DeviceDataUploadTypes.All (100) forgets them all.
        /// </summary>
        public void ResetDeviceChanges(int uploadType)
        {
            changes.RemoveAll(c => uploadType == (int)Globals.DeviceDataUploadTypes.All || c.Type == uploadType);
        }
    }
}
