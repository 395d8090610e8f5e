using System.Collections.Generic;

namespace Lanrolin.SIP
{
    /// <summary>
    /// The input or output devices in the order they were added, and the active one, kept by id so
    /// it survives a refresh of the list. The system default (-1) is active until another is set.
    /// </summary>
    public class AudioDeviceList : ILanrolinAudioDevices
    {
        private readonly List<AudioDeviceDesignation> _devices = new List<AudioDeviceDesignation>();
        private int _activeDeviceId = -1;

        public IEnumerable<AudioDeviceDesignation> AvailableDevices => _devices;
        public string ActiveDevice => _devices.Find(device => device.Id == _activeDeviceId)?.Name;

        public void ClearList()
        {
            _devices.Clear();
        }

        public void AddDevice(AudioDeviceDesignation device)
        {
            _devices.Add(device);
        }

        /// <summary>
        /// An unknown name gives -1, the system default.
        /// </summary>
        public int GetDeviceIdByName(string name)
        {
            AudioDeviceDesignation device = _devices.Find(d => d.Name == name);
            return device != null ? device.Id : -1;
        }

        public void SetActiveDeviceId(int deviceId)
        {
            _activeDeviceId = deviceId;
        }
    }
}
