/*
 * Tags naming each packet kind, set by the packet constructors.
 */
namespace Social {
    public enum SocialTag {
        Login,
        ChatInfo,
        Whisper
    }
}
