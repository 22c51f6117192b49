using System.Security.Cryptography;
using System.Text;

namespace Belmelor
{
	/// <summary>
	/// Encrypts progress photos: AES-256-CBC with the SHA-256 of the key string as the key. The
	/// random IV is written before the cipher text.
	/// </summary>
	public static class Crypto
	{
		const int IVLength = 16;

		public static byte[] encrypt(byte[] data, string key)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
				byte[] iv = RandomNumberGenerator.GetBytes(IVLength);
				byte[] cipher = aes.EncryptCbc(data, iv);

				byte[] result = new byte[IVLength + cipher.Length];
				iv.CopyTo(result, 0);
				cipher.CopyTo(result, IVLength);
				return result;
			}
		}

		/// <summary>
		/// Data that is too short or does not decrypt with this key (a wrong key, or a file that was
		/// never encrypted) gives an empty array, which LoadImage rejects.
		/// </summary>
		public static byte[] decrypt(byte[] data, string key)
		{
			if (data.Length < IVLength * 2)
			{
				return new byte[0];
			}
			using (Aes aes = Aes.Create())
			{
				aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
				try
				{
					return aes.DecryptCbc(new System.ReadOnlySpan<byte>(data, IVLength, data.Length - IVLength), new System.ReadOnlySpan<byte>(data, 0, IVLength));
				}
				catch (CryptographicException)
				{
					return new byte[0];
				}
			}
		}
	}
}
