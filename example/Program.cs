/*
 * Runs one S3 operation from the command line through the S3Interface contract: the first three
 * arguments go to Init, the fourth picks the call, and the fifth and sixth give its path and, for
 * upload and download, its key. Each returned code is printed as eight hex digits, and any value
 * given back is printed on the lines after it. The process exits with 2 for bad usage or an
 * unknown command, 1 for any nonzero code and 0 otherwise.
 */
using System;
using S3COMInterface;

namespace S3COMInterface.Example
{
    /// <summary>
    /// Does the native client's part: holds S3InterfaceImpl as S3Interface, calls Init and then the
    /// one call named on the command line, and prints the code it returned and what it gave back.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: <bucket> <access-key-id> <secret-key> [isdir P | isfile P | parent P | list DIR | mkdir DIR"
                    + " | rmdir DIR | rm KEY | upload LOCAL KEY | download LOCAL KEY | mdtm KEY | size KEY | deleteall]");
                return 2;
            }

            S3Interface s3 = new S3InterfaceImpl();
            int hr = s3.Init(args[0], args[1], args[2]);
            Console.WriteLine("Init: 0x{0:X8}", hr);
            // With exactly three arguments the run is only an Init check, so it ends here whether
            // Init succeeded or not.
            if (hr != 0 || args.Length == 3)
            {
                return hr == 0 ? 0 : 1;
            }

            string command = args[3];
            // Missing operands become empty strings, so "list" with no DIR lists the bucket root
            // rather than failing, and "deleteall" ignores both.
            string path = args.Length > 4 ? args[4] : "";
            string key = args.Length > 5 ? args[5] : "";
            uint threadId = (uint)Environment.CurrentManagedThreadId;
            // Stays null for calls that give nothing back, so only calls with an out value print a
            // second line.
            object result = null;
            switch (command)
            {
                case "isdir": hr = s3.IsDirectory(path, out bool bIsDir); result = bIsDir; break;
                case "isfile": hr = s3.IsFile(path, out bool bIsFile); result = bIsFile; break;
                case "parent": hr = s3.GetParentDirectory(path, out string strParent); result = strParent; break;
                // The listed keys are joined so that each is printed on a line of its own.
                case "list": hr = s3.List(path, out string[] strList); result = string.Join(Environment.NewLine, strList); break;
                case "mkdir": hr = s3.CreateFolder(path); break;
                case "rmdir": hr = s3.DeleteFolder(path); break;
                case "rm": hr = s3.DeleteFile(path); break;
                case "upload": hr = s3.UploadFile(path, key, threadId); break;
                case "download": hr = s3.DownloadFile(path, key, threadId); break;
                case "mdtm": hr = s3.GetMDTM(path, out DateTime dt); result = dt; break;
                case "size": hr = s3.GetFileSize(path, out long nFileSize); result = nFileSize; break;
                case "deleteall": hr = s3.DeleteAll(); break;
                default:
                    Console.Error.WriteLine("unknown command: " + command);
                    return 2;
            }

            Console.WriteLine("{0}: 0x{1:X8}", command, hr);
            if (result != null)
            {
                Console.WriteLine(result);
            }
            return hr == 0 ? 0 : 1;
        }
    }
}
