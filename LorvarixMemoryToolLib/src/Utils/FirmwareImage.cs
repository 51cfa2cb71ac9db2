/*
 * Loads firmware as a list of text lines, either from a plain text file with a version supplied by
 * the caller, or from an AES-encrypted file whose first line holds the version as a JSON string.
 * WriteCypherTextFile writes that same encrypted layout. Both directions use the same static key
 * and IV, so a file it writes can be read back by the one-argument constructor. The lines are
 * stored as read and are not parsed further.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Lorvarix.MemoryToolLib.Utils
{
    public class FirmwareImage
    {
        /// <summary>
        /// Key and IV are shared by encryption and decryption; changing either makes files written
        /// earlier unreadable here.
        /// </summary>
        static readonly byte[] _key = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        static readonly byte[] _iv = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public readonly string FWVersion;

        IEnumerable<string> _HexFile;
        /// <summary>
        /// Set only by the constructors; each entry is one line of the source file without its line
        /// terminator.
        /// </summary>
        public IEnumerable<string> HexFile
        {
            get
            {
                return _HexFile;
            }
        }

        public FirmwareImage(string fwVersion, string pathToPlainTextFile)
        {
            if (string.IsNullOrWhiteSpace(fwVersion))
                throw new ArgumentException(nameof(fwVersion));

            // The existence check runs before opening, so a missing file raises ArgumentException
            // rather than a file-not-found error.
            if (string.IsNullOrWhiteSpace(pathToPlainTextFile) || !File.Exists(pathToPlainTextFile))
                throw new ArgumentException(nameof(pathToPlainTextFile));

            FWVersion = fwVersion;

            var file = File.OpenText(pathToPlainTextFile);

            var fwLines = new List<string>();

            while (!file.EndOfStream)
            {
                fwLines.Add(file.ReadLine());
            }

            _HexFile = fwLines;
        }

        public FirmwareImage(string pathToCypherTextFile)
        {
            if (string.IsNullOrWhiteSpace(pathToCypherTextFile) || !File.Exists(pathToCypherTextFile))
                throw new ArgumentException(nameof(pathToCypherTextFile));

            var aes = new AesManaged();

            var decryptor = aes.CreateDecryptor(_key, _iv);

            // Create the streams used for decryption. 

            using (var fileStream = new FileStream(pathToCypherTextFile, FileMode.Open))
            {
                using (var cryptoStream = new CryptoStream(fileStream, decryptor, CryptoStreamMode.Read))
                {
                    using (var reader = new StreamReader(cryptoStream))
                    {
                        // The first decrypted line must be a JSON string, matching what
                        // WriteCypherTextFile emits; decryption or JSON errors propagate as
                        // exceptions.
                        var versionStr = reader.ReadLine();

                        FWVersion = JsonConvert.DeserializeObject<string>(versionStr);

                        var fwLines = new List<string>();

                        while (!reader.EndOfStream)
                        {
                            fwLines.Add(reader.ReadLine());
                        }

                        _HexFile = fwLines;
                    }
                }
            }
        }

        public void WriteCypherTextFile(string pathToCypherTextFile)
        {
            if (string.IsNullOrWhiteSpace(pathToCypherTextFile))
                throw new ArgumentException(nameof(pathToCypherTextFile));

            var aes = new AesManaged();

            var encryptor = aes.CreateEncryptor(_key, _iv);

            // Create the streams used for encryption. 

            using (var fileStream = new FileStream(pathToCypherTextFile, FileMode.Create))
            {
                using (var cryptoStream = new CryptoStream(fileStream, encryptor, CryptoStreamMode.Write))
                {
                    // Disposing the writer flushes it and the CryptoStream, which writes the final
                    // padded block; skipping disposal would leave the file truncated.
                    using (var writer = new StreamWriter(cryptoStream))
                    {
                        // Serialize the version in JSON to the first line

                        var versionStr = JsonConvert.SerializeObject(FWVersion);
                        // The version line is written first because the reading constructor treats
                        // the first line as the version and the rest as hex lines.
                        writer.WriteLine(versionStr);

                        foreach (var line in HexFile)
                        {
                            writer.WriteLine(line);
                        }
                    }

                    fileStream.Close();
                }
            }
        }
    }
}
