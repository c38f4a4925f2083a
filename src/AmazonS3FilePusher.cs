/*
 * Uploads one local file to an S3 bucket under a given key and reports the outcome as a
 * TransferResult instead of throwing. TransferFile builds a new path-style client from the Key and
 * Secret properties on each call, so both must be set first, and it blocks until the upload
 * finishes.
 */
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;

namespace AmazonS3FilePusher
{
    // The values are the program's exit codes
    public enum TransferResult { Stored = 0, FileUnreadable = 1, S3Failed = 2 }

    public class AmazonS3FilePusher
    {
        public string Key { get; set; }
        public string Secret { get; set; }

        public TransferResult TransferFile(string filePath, string bucketName, string keyName)
        {
            try
            {
                using (var client = new AmazonS3Client(Key, Secret, new AmazonS3Config { ForcePathStyle = true }))
                {
                    var request = new PutObjectRequest { BucketName = bucketName, Key = keyName, FilePath = filePath, UseChunkEncoding = false };
                    // Blocking with GetResult rethrows the original exception rather than an
                    // AggregateException, so the typed catch clauses below still match; any other
                    // exception type reaches the caller.
                    client.PutObjectAsync(request).GetAwaiter().GetResult();
                }
                return TransferResult.Stored;
            }
            catch (IOException e)
            {
                Trace.WriteLine("Cannot read file: " + e.Message);
                return TransferResult.FileUnreadable;
            }
            catch (Exception e) when (e is AmazonServiceException || e is HttpRequestException)
            {
                Trace.WriteLine("S3 failed: " + e.Message);
                return TransferResult.S3Failed;
            }
        }
    }
}
