/*
 * Holds a Microsoft account's id, display name and principal name; ToString joins them as
 * id;displayName;userPrincipalName.
 */
using System.Text.Json.Serialization;

namespace Music;

public class MicrosoftUser
{
    public string displayName { get; set; }

    public string userPrincipalName { get; set; }

    public string id { get; set; }

    public override string ToString() => this.id + ";" + this.displayName + ";" + this.userPrincipalName;
}
