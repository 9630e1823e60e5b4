/*
 * Message destination channels and priority levels used when printing messages.
 */
namespace EasyLink.Message
{
    public enum CHANNEL
    {
        NONE,
        STDOUT,
        STDOUTGUI
    }
    public enum PRIO
    {
        CRITICAL,
        NORMAL,
        GENERAL
    }
}
