/*
 * Holds a Google account's id, name and email; ToString joins them as id;name;email.
 */
using System.Text.Json.Serialization;

namespace Music;

public class GoogleUser
{
    public string id { get; set; }

    public string email { get; set; }

    public string name { get; set; }

    public override string ToString() => this.id + ";" + this.name + ";" + this.email;
}
