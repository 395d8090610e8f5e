namespace Lanrolin.Network
{
    /// <summary>
    /// The multiplayer messages. Each is written with NetworkStream and starts with its type as an int;
    /// the server hands it to the other clients with the sender's network id.
    /// </summary>
    public static class Protocols
    {
        /// <summary>
        /// Layouts after the type: VISITOR_PROFILE the sender's compressed profile as UTF-8 to the end;
        /// VISITOR_TRANSFORM position, rotation, sitting; SEAT_STATUS seat id, occupied (bool);
        /// MODEL_TRANSFORM, CONTENT_STATE and CONTENT_MESSAGE zone id, content id, then the content's
        /// own bytes; the admin commands the target's network id and one int argument;
        /// STAND_CONTENT_LIST_UPDATE the stand id.
        /// </summary>
        public enum MessageTypes
        {
            VISITOR_PROFILE,
            VISITOR_TRANSFORM,
            SEAT_STATUS,
            MODEL_TRANSFORM,
            CONTENT_STATE,
            CONTENT_MESSAGE,
            MUTE_FOR_ALL,
            UNMUTE_FOR_ALL,
            MUTE_STATUS_REQUEST,
            MUTE_STATUS_ANSWER,
            KICK,
            TELEPORT_TO_ADMIN,
            SIT_ON_SEAT,
            STAND_CONTENT_LIST_UPDATE
        }
    }
}
