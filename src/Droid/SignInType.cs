/*
 * Sign-in providers, with None as the default zero value.
 */
namespace Music.Droid
{
    public enum SignInType
    {
        None, Google, Microsoft, Dropbox
    }
}
