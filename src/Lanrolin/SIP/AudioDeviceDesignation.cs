namespace Lanrolin.SIP
{
    /// <summary>
    /// An audio device by its index in the system's list (-1 for the system default) and its name.
    /// </summary>
    public class AudioDeviceDesignation
    {
        public int Id { get; private set; }
        public string Name { get; private set; }

        public AudioDeviceDesignation(int id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
