using System;

namespace Lanrolin
{
    /// <summary>
    /// A conference room the client calls or has joined. Two configs are equal when they name the
    /// same room (name and id); Empty names none.
    /// </summary>
    public struct ChannelConfig : IEquatable<ChannelConfig>
    {
        public static ChannelConfig Empty => default(ChannelConfig);

        public string Name { get; set; }
        public int Id { get; set; }
        public bool IsMuted { get; set; }
        public LanrolinSDK.ZoneSoundType SoundType { get; set; }

        public bool IsEmpty => string.IsNullOrEmpty(Name);
        public (string, int) ConnectData => (Name, Id);

        public bool Equals(ChannelConfig other) => Name == other.Name && Id == other.Id;
        public override bool Equals(object obj) => obj is ChannelConfig other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(Name, Id);
        public override string ToString() => $"{Name}|{Id}";

        public static bool operator ==(ChannelConfig a, ChannelConfig b) => a.Equals(b);
        public static bool operator !=(ChannelConfig a, ChannelConfig b) => !a.Equals(b);
    }
}
