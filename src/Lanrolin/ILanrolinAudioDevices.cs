/*
 * Read-only view of audio devices and the active one's name, implemented by AudioDeviceList.
 */
using System.Collections.Generic;

namespace Lanrolin
{
    public interface ILanrolinAudioDevices
    {
        IEnumerable<SIP.AudioDeviceDesignation> AvailableDevices { get; }
        string ActiveDevice { get; }
    }
}
