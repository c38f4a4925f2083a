using AmazonS3FilePusher;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace AmazonS3FilePusher
{
    class Program
    {
        static int Main(string[] args)
        {

            string md5 = null;

            switch (args.Length)
            {
                case 1:
                    md5 = "0x" + HashFile(args[0]);
                    break;
                case 2:
                    md5 = args[1];
                    // A supplied hash gets "0x" added unless it already starts with it, so both
                    // forms pass the check below.
                    if (md5.IndexOf("0x") != 0)
                    {
                        md5 = "0x" + md5;
                    }
                    // After the prefix the hash must be exactly 32 hex digits in either case;
                    // anything else exits with 3.
                    if (!Regex.IsMatch(md5, @"^0x[a-fA-F0-9]{32}$"))
                    {
                        Trace.WriteLine("Invalid md5: " + md5);
                        return 3;
                    }
                    break;
                // Zero or more than two arguments also exit with 3, with nothing traced.
                default:
                    return 3;
            }

            var pusher = new AmazonS3FilePusher();
            pusher.Key = "YOUR_ACCESS_KEY_ID";
            pusher.Secret = "YOUR_SECRET_ACCESS_KEY";

            string file = args[0];

            // Get rid of unc magic
            const string uncMagic = @"\\?\";
            if (file.IndexOf(uncMagic) == 0)
            {
                file = file.Substring(uncMagic.Length);
            }

            const string uncNet = @"UNC\";
            if (file.IndexOf(uncNet) == 0)
            {
                // Keeps one backslash of the prefix and adds another, so "UNC\server\share\f.ps1"
                // becomes "\\server\share\f.ps1".
                file = @"\" + file.Substring(uncNet.Length - 1);
            }

            // The object key is the "0x"-prefixed hash, a slash, then the text after the last
            // backslash; a path without one is used whole.
            return (int)pusher.TransferFile(file, "scriptuploads.example", md5 + "/" + file.Substring(file.LastIndexOf('\\') + 1));
        }

        //This function gets an MD5 hash from a file at the given full path
        public static string HashFile(string filePath)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return HashFile(stream);
            }
        }

        //This function gets an MD5 hash from a file as a stream
        public static string HashFile(FileStream stream)
        {
            StringBuilder hashString = new StringBuilder();
            if (stream != null)
            {
                //This will ensure the hash is running on the entire file
                stream.Seek(0, SeekOrigin.Begin);
                MD5 hasher = MD5.Create();
                var hash = hasher.ComputeHash(stream);
                foreach (byte hashByte in hash)
                {
                    // Lowercase two-digit hex per byte gives 32 characters for the 16-byte MD5.
                    hashString.Append(hashByte.ToString("x2"));
                }
                //This resets the stream after we are done using it
                stream.Seek(0, SeekOrigin.Begin);
            }
            // A null stream yields an empty string.
            return hashString.ToString();
        }
    }
}
