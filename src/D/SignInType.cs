/*
 * Sign-in choices; None is zero, so it is the default value.
 */
namespace Music.D
{
    public enum SignInType
    {
       None,
       Google,
       Microsoft,
       Dropbox
    }
}
