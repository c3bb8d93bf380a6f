// Stand-in for the AWS SDK for .NET version 1, which no registry serves: the requests, responses
// and progress arguments that S3COMInterface uses. The client hands them on to AWSSDK.S3 version 4.
extern alias S3v4;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using V4 = S3v4::Amazon.S3;

namespace Amazon.S3.Model
{
    /// <summary>
    /// Timeout is in milliseconds and limits the call that takes the request; 0 sets no limit.
    /// </summary>
    public class S3Request<TRequest> where TRequest : S3Request<TRequest>
    {
        public string BucketName { get; set; }
        public string Key { get; set; }
        public int Timeout { get; set; }

        public TRequest WithBucketName(string bucketName)
        {
            BucketName = bucketName;
            return (TRequest)this;
        }

        public TRequest WithKey(string key)
        {
            Key = key;
            return (TRequest)this;
        }
    }

    public class ListBucketsRequest { }
    public class PutBucketRequest : S3Request<PutBucketRequest> { }
    public class DeleteBucketRequest : S3Request<DeleteBucketRequest> { }
    public class DeleteObjectRequest : S3Request<DeleteObjectRequest> { }
    public class GetObjectRequest : S3Request<GetObjectRequest> { }

    public class ListObjectsRequest : S3Request<ListObjectsRequest>
    {
        public string Prefix { get; set; }
        public string Marker { get; set; }

        public ListObjectsRequest WithPrefix(string prefix)
        {
            Prefix = prefix;
            return this;
        }

        public ListObjectsRequest WithMarker(string marker)
        {
            Marker = marker;
            return this;
        }
    }

    /// <summary>
    /// Builds the version 4 request that the client sends, and raises PutObjectProgressEvent as
    /// that request reports the bytes sent.
    /// </summary>
    public class PutObjectRequest : S3Request<PutObjectRequest>
    {
        internal readonly V4.Model.PutObjectRequest Sent = new V4.Model.PutObjectRequest();

        public PutObjectRequest()
        {
            Sent.StreamTransferProgress += (sender, args) =>
                PutObjectProgressEvent?.Invoke(this, new PutObjectProgressArgs { TransferredBytes = args.TransferredBytes });
        }

        public event EventHandler<PutObjectProgressArgs> PutObjectProgressEvent;

        public PutObjectRequest WithContentBody(string contentBody)
        {
            Sent.ContentBody = contentBody;
            return this;
        }

        public PutObjectRequest WithFilePath(string filePath)
        {
            Sent.FilePath = filePath;
            return this;
        }

        public PutObjectRequest WithMetaData(string name, string value)
        {
            Sent.Metadata.Add(name, value);
            return this;
        }
    }

    public class S3Response : IDisposable
    {
        public virtual void Dispose() { }
    }

    public class DeleteObjectResponse : S3Response { }

    public class ListBucketsResponse : S3Response
    {
        public List<S3Bucket> Buckets { get; set; }
    }

    public class ListObjectsResponse : S3Response
    {
        public List<S3Object> S3Objects { get; set; }
        public bool IsTruncated { get; set; }

        /// <summary>
        /// The key that the next page starts after: the server's, else the last key of this page.
        /// </summary>
        public string NextMarker { get; set; }
    }

    /// <summary>
    /// Holds the version 4 response and its stream; WriteObjectProgressEvent is raised as that
    /// response reports the bytes written.
    /// </summary>
    public class GetObjectResponse : S3Response
    {
        private readonly V4.Model.GetObjectResponse m_response;

        internal GetObjectResponse(V4.Model.GetObjectResponse response)
        {
            m_response = response;
            foreach (string name in response.Metadata.Keys)
            {
                Metadata[name] = response.Metadata[name];
            }
            response.WriteObjectProgressEvent += (sender, args) =>
                WriteObjectProgressEvent?.Invoke(this, new WriteObjectProgressArgs { TransferredBytes = args.TransferredBytes });
        }

        public NameValueCollection Metadata { get; } = new NameValueCollection();

        public event EventHandler<WriteObjectProgressArgs> WriteObjectProgressEvent;

        public void WriteResponseStreamToFile(string filePath)
        {
            m_response.WriteResponseStreamToFileAsync(filePath, false, CancellationToken.None).GetAwaiter().GetResult();
        }

        public override void Dispose()
        {
            m_response.Dispose();
        }
    }

    public class S3Bucket
    {
        public string BucketName { get; set; }
    }

    public class S3Object
    {
        public string Key { get; set; }
        public long Size { get; set; }
    }

    public class PutObjectProgressArgs : EventArgs
    {
        public long TransferredBytes { get; internal init; }
    }

    public class WriteObjectProgressArgs : EventArgs
    {
        public long TransferredBytes { get; internal init; }
    }
}
