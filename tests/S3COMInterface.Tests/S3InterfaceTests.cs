/*
 * Exercises the library end to end against a live S3 server, driving it only through the
 * S3Interface contract. Most tests call Connect for a fresh bucket, build local files of known
 * size with LocalFile, and compare sorted listings from List against expected keys. Return codes
 * are checked against zero, against HRESULTs built from Win32 errors, and against S3ErrorCode
 * values cast to int. PathRules runs on an instance that never had Init called, and the last test
 * calls S3ErrorCodeTranslator directly.
 */
using System;
using System.IO;
using Amazon.S3;
using Xunit;

// DeleteAll empties every bucket that the server holds, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace S3COMInterface.Tests
{
    /// <summary>
    /// Runs the library as a native client does, through S3Interface, against the S3 server that
    /// AWS_ENDPOINT_URL_S3 names; each test works in a bucket of its own.
    /// </summary>
    public class S3InterfaceTests
    {
        // HRESULT_FROM_WIN32 of ERROR_FILE_NOT_FOUND, ERROR_PATH_NOT_FOUND, ERROR_DIR_NOT_EMPTY,
        // ERROR_FILE_INVALID and ERROR_NOT_FOUND.
        private const int FileNotFound = unchecked((int)0x80070002);
        private const int PathNotFound = unchecked((int)0x80070003);
        private const int DirNotEmpty = unchecked((int)0x80070091);
        private const int FileInvalid = unchecked((int)0x800703EE);
        private const int NotFound = unchecked((int)0x80070490);

        /// <summary>
        /// The bucket name is "test-" plus a 32-digit GUID, 37 characters, within S3's 3 to 63
        /// limit, so each test gets a bucket of its own; the assertion relies on Init creating a
        /// bucket that does not yet exist.
        /// </summary>
        private static S3Interface Connect()
        {
            S3Interface s3 = new S3InterfaceImpl();
            Assert.Equal(0, s3.Init("test-" + Guid.NewGuid().ToString("N"), "testing", "testing"));
            return s3;
        }

        /// <summary>
        /// Seeding Random with the size makes the contents repeatable, so two LocalFile(10) calls
        /// give files with the same ten bytes; GetTempFileName creates the file and WriteAllBytes
        /// then overwrites it.
        /// </summary>
        private static string LocalFile(int size)
        {
            string path = Path.GetTempFileName();
            var bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Ordinal sorting keeps assertions independent of the order keys come back in; for example
        /// "a/sub/" sorts before "a/x.txt" because 's' precedes 'x'.
        /// </summary>
        private static string[] List(S3Interface s3, string dir)
        {
            Assert.Equal(0, s3.List(dir, out string[] keys));
            Array.Sort(keys, StringComparer.Ordinal);
            return keys;
        }

        [Fact]
        public void InitCreatesMissingBucketAndReturnsS3Errors()
        {
            string bucket = "test-" + Guid.NewGuid().ToString("N");
            S3Interface s3 = new S3InterfaceImpl();
            Assert.Equal(0, s3.Init(bucket, "testing", "testing"));
            // A second Init on the same bucket must also succeed, so Init accepts a bucket that
            // already exists.
            Assert.Equal(0, s3.Init(bucket, "testing", "testing"));
            Assert.Empty(List(s3, ""));

            // A two-character name is below S3's three-character minimum, so the server's
            // InvalidBucketName error must come back as that enum value cast to int.
            Assert.Equal(unchecked((int)S3ErrorCode.InvalidBucketName), new S3InterfaceImpl().Init("ab", "testing", "testing"));
        }

        [Fact]
        public void PathRules()
        {
            S3Interface s3 = new S3InterfaceImpl();
            // A trailing slash or the empty root marks a directory, and anything else, even "a"
            // with no extension, counts as a file.
            foreach (var (path, isDir) in new[] { ("", true), ("a/", true), ("a/b.txt", false), ("a", false) })
            {
                Assert.Equal(0, s3.IsDirectory(path, out bool dir));
                Assert.Equal(isDir, dir);
                Assert.Equal(0, s3.IsFile(path, out bool file));
                Assert.Equal(!isDir && path != "", file);
            }
            // Parents keep their trailing slash, so "a/b/" gives "a/", while a top-level key and
            // the root itself both give the empty root.
            foreach (var (path, parent) in new[] { ("a/b/c.txt", "a/b/"), ("a/b/", "a/"), ("top.txt", ""), ("", "") })
            {
                Assert.Equal(0, s3.GetParentDirectory(path, out string found));
                Assert.Equal(parent, found);
            }
        }

        [Fact]
        public void ListReturnsOneLevelBelowAFolder()
        {
            S3Interface s3 = Connect();
            Assert.Equal(0, s3.CreateFolder("a/sub/"));
            string local = LocalFile(10);
            Assert.Equal(0, s3.UploadFile(local, "a/x.txt", 0));
            Assert.Equal(0, s3.UploadFile(local, "a/sub/y.txt", 0));

            // Only direct children come back: "a/sub/y.txt" lies two levels down and is left out,
            // while the folder "a/sub/" appears as a key with its slash.
            Assert.Equal(new[] { "a/sub/", "a/x.txt" }, List(s3, "a/"));
            // Listing a file path fails with ERROR_NOT_FOUND yet still sets the out array to an
            // empty one rather than null, or Assert.Empty would throw.
            Assert.Equal(NotFound, s3.List("a/x.txt", out string[] keys));
            Assert.Empty(keys);
        }

        [Fact]
        public void CreateFolderMakesEveryLevel()
        {
            S3Interface s3 = Connect();
            Assert.Equal(0, s3.CreateFolder("a/b/"));
            // Creating "a/b/" also made "a/", since the root lists it and it lists "a/b/".
            Assert.Equal(new[] { "a/" }, List(s3, ""));
            Assert.Equal(new[] { "a/b/" }, List(s3, "a/"));

            // A folder path without a trailing slash is refused with ERROR_FILE_INVALID.
            Assert.Equal(FileInvalid, s3.CreateFolder("c"));
        }

        [Fact]
        public void DeleteFolderOnlyWhenEmpty()
        {
            S3Interface s3 = Connect();
            Assert.Equal(0, s3.CreateFolder("a/b/"));
            // A folder holding only a subfolder still counts as not empty, so the child must be
            // removed first.
            Assert.Equal(DirNotEmpty, s3.DeleteFolder("a/"));
            Assert.Equal(0, s3.DeleteFolder("a/b/"));
            Assert.Empty(List(s3, "a/"));
            Assert.Equal(PathNotFound, s3.DeleteFolder("missing/"));
        }

        [Fact]
        public void DeleteFileRemovesTheKey()
        {
            S3Interface s3 = Connect();
            Assert.Equal(0, s3.UploadFile(LocalFile(10), "f.txt", 0));
            Assert.Equal(0, s3.DeleteFile("f.txt"));
            Assert.Empty(List(s3, ""));
        }

        [Fact]
        public void UploadFileMakesParentFolders()
        {
            S3Interface s3 = Connect();
            // 300 * 1024 is 307200 bytes; the folders "a/" and "a/b/" appear without any
            // CreateFolder call.
            Assert.Equal(0, s3.UploadFile(LocalFile(300 * 1024), "a/b/f.bin", 0));
            Assert.Equal(new[] { "a/" }, List(s3, ""));
            Assert.Equal(new[] { "a/b/f.bin" }, List(s3, "a/b/"));

            // Uploading a local file that does not exist fails, and the listing after it shows
            // that the failed upload left no "c/" folder behind.
            Assert.NotEqual(0, s3.UploadFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), "c/f.bin", 0));
            Assert.Equal(new[] { "a/" }, List(s3, ""));
        }

        [Fact]
        public void DownloadFileWritesTheSameBytes()
        {
            S3Interface s3 = Connect();
            string local = LocalFile(300 * 1024);
            Assert.Equal(0, s3.UploadFile(local, "f.bin", 0));
            string copy = Path.GetTempFileName();
            Assert.Equal(0, s3.DownloadFile(copy, "f.bin", 0));
            Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(copy));

            // A missing key yields S3's NoSuchKey code rather than a Win32 one, unlike GetFileSize
            // below.
            Assert.Equal(unchecked((int)S3ErrorCode.NoSuchKey), s3.DownloadFile(copy, "missing.bin", 0));
        }

        [Fact]
        public void GetMDTMReturnsTheLocalWriteTime()
        {
            S3Interface s3 = Connect();
            string local = LocalFile(10);
            var written = new DateTime(2020, 5, 17, 15, 42, 9);
            File.SetLastWriteTime(local, written);
            Assert.Equal(0, s3.UploadFile(local, "f.txt", 0));
            Assert.Equal(0, s3.GetMDTM("f.txt", out DateTime dt));
            // GetMDTM must give back the write time set on the local file before upload, to the
            // second, not the time of the upload.
            Assert.Equal(written, dt);

            // A folder path gives success with a default DateTime rather than an error.
            Assert.Equal(0, s3.GetMDTM("a/", out dt));
            Assert.Equal(new DateTime(), dt);
        }

        [Fact]
        public void GetFileSizeOfMissingKeyIsFileNotFound()
        {
            S3Interface s3 = Connect();
            Assert.Equal(0, s3.UploadFile(LocalFile(1234), "a/b/f.bin", 0));
            Assert.Equal(0, s3.GetFileSize("a/b/f.bin", out long size));
            Assert.Equal(1234, size);
            // Here a missing key maps to ERROR_FILE_NOT_FOUND, whereas DownloadFile returned S3's
            // NoSuchKey.
            Assert.Equal(FileNotFound, s3.GetFileSize("missing.bin", out size));
        }

        [Fact]
        public void DeleteAllEmptiesRootAndRemovesOtherBuckets()
        {
            S3Interface root = Connect();
            S3Interface other = Connect();
            Assert.Equal(0, root.CreateFolder("a/b/c/"));
            Assert.Equal(0, other.CreateFolder("b/c/d/"));

            Assert.Equal(0, root.DeleteAll());
            // Root keeps its bucket but loses everything in it, and listing the vanished "a/b/"
            // still succeeds with no keys.
            Assert.Empty(List(root, "a/b/"));
            // The other test's bucket itself is gone, so listing through its instance fails with
            // NoSuchBucket.
            Assert.Equal(unchecked((int)S3ErrorCode.NoSuchBucket), other.List("", out string[] keys));
        }

        [Fact]
        public void TranslatorMapsListedCodesAndNoOthers()
        {
            var translator = new S3ErrorCodeTranslator();
            // Translate works from the exception's ErrorCode string: "SlowDown" is a listed code,
            // while "NoSuchUpload" is not and falls to Unknown, which as an int is negative and so
            // reads as a failure HRESULT.
            Assert.Equal(unchecked((int)S3ErrorCode.SlowDown), translator.Translate(new AmazonS3Exception("", null, "SlowDown")));
            int unknown = translator.Translate(new AmazonS3Exception("", null, "NoSuchUpload"));
            Assert.Equal(unchecked((int)S3ErrorCode.Unknown), unknown);
            Assert.True(unknown < 0);
        }
    }
}
