// Stand-in for the licence crypto of Pelteno.ContainerManager.V2.SkV2Api, which is not in the tree and
// cannot be derived from it. GetDeviceInfoBytes returns real bytes identifying this machine; every
// licence handed to ReadMasterKey is refused, so no content key is ever produced here.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Pelteno.ContainerManager.V2
{
    public class SkV2Api : IDisposable
    {
        private readonly byte[] _keyData;

        public SkV2Api(byte[] keyData)
        {
            _keyData = keyData;
        }

        /// <summary>
        /// The machine id (/etc/machine-id, else the machine name), hashed with SHA-256.
        /// </summary>
        public static byte[] GetDeviceInfoBytes()
        {
            string id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : string.Empty;
            if (id.Length == 0)
                id = Environment.MachineName;
            using (var sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(id));
        }

        public byte[] ReadMasterKey(byte[] licence, byte[] signature)
        {
            throw new CryptographicException("Licence refused: the licence crypto is not available.");
        }

        public void Dispose()
        {
        }
    }
}
