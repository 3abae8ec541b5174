/*
 * Stores a signed-in account's user object, its tokens and the access-token expiry in UTC ticks;
 * XmlSerializer writes User as a MicrosoftUser, GoogleUser or DropboxUser element chosen by its
 * runtime type.
 */
using System.Xml.Serialization;

namespace Music;

public class SignedInAccount
{
    [XmlElement(nameof(MicrosoftUser), typeof(MicrosoftUser))]
    [XmlElement(nameof(GoogleUser), typeof(GoogleUser))]
    [XmlElement(nameof(DropboxUser), typeof(DropboxUser))]
    public object? User { get; set; }

    public string? RefreshToken { get; set; }

    public string? AccessToken { get; set; }

    public long AccessTokenExpirationTimeUtcTicks { get; set; }

    public override string ToString() => $"{this.User};a[{this.AccessToken}];r[{this.RefreshToken}]";
}
