// Stand-in for Java.Security: MessageDigest over .NET hash algorithms.
using System.Security.Cryptography;

namespace Java.Security
{
	public sealed class MessageDigest : Java.Lang.Object
	{
		readonly IncrementalHash hash;

		MessageDigest(HashAlgorithmName name) => this.hash = IncrementalHash.CreateHash(name);

		/// <summary>
		/// Other names fall back to SHA-256 here; Java throws NoSuchAlgorithmException for unknown
		/// ones.
		/// </summary>
		public static MessageDigest GetInstance(string algorithm) => new(algorithm.Replace("-", string.Empty).ToUpperInvariant() switch
		{
			"MD5" => HashAlgorithmName.MD5,
			"SHA1" => HashAlgorithmName.SHA1,
			_ => HashAlgorithmName.SHA256,
		});

		public void Update(byte[] input) => this.hash.AppendData(input);
		public byte[] Digest() => this.hash.GetHashAndReset();
	}
}
