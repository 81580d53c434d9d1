/*
 * Names the encryption panel's mode: none, encrypt or decrypt.
 */
namespace EncryptFiles
{
    public enum EncryptMode
    {
        None,
        Encrypt, 
        Decrypt
    }
}
