// Stand-in for the AWS SDK for .NET version 1, which no registry serves: the client, its interface
// and its exception as S3COMInterface calls them. Each call is handed on to the served AWSSDK.S3
// version 4 (extern alias S3v4) and waited on; its S3 errors come back as this AmazonS3Exception.
extern alias S3v4;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.S3.Model;
using V4 = S3v4::Amazon.S3;

namespace Amazon.S3
{
    public interface AmazonS3
    {
        ListBucketsResponse ListBuckets(ListBucketsRequest request);
        ListObjectsResponse ListObjects(ListObjectsRequest request);
        DeleteObjectResponse DeleteObject(DeleteObjectRequest request);
        void DeleteBucket(DeleteBucketRequest request);
        void PutBucket(PutBucketRequest request);
        S3Response PutObject(PutObjectRequest request);
        GetObjectResponse GetObject(GetObjectRequest request);
    }

    public class AmazonS3Exception : Exception
    {
        public AmazonS3Exception(string message, Exception innerException, string errorCode)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
    }

    /// <summary>
    /// The endpoint is AWSSDK.S3's own: the setting AWS_ENDPOINT_URL_S3 where it is set, else Amazon.
    /// </summary>
    public class AmazonS3Client : AmazonS3
    {
        private readonly V4.AmazonS3Client m_client;

        public AmazonS3Client(string awsAccessKeyId, string awsSecretAccessKey)
        {
            m_client = new V4.AmazonS3Client(awsAccessKeyId, awsSecretAccessKey);
        }

        public ListBucketsResponse ListBuckets(ListBucketsRequest request)
        {
            var response = Wait(token => m_client.ListBucketsAsync(token), 0);
            return new ListBucketsResponse
            {
                Buckets = (response.Buckets ?? new()).ConvertAll(bucket => new S3Bucket { BucketName = bucket.BucketName })
            };
        }

        public ListObjectsResponse ListObjects(ListObjectsRequest request)
        {
            var v4Request = new V4.Model.ListObjectsRequest { BucketName = request.BucketName, Prefix = request.Prefix, Marker = request.Marker };
            var response = Wait(token => m_client.ListObjectsAsync(v4Request, token), request.Timeout);
            var objects = (response.S3Objects ?? new()).ConvertAll(obj => new S3Object { Key = obj.Key, Size = obj.Size ?? 0 });
            return new ListObjectsResponse
            {
                S3Objects = objects,
                IsTruncated = response.IsTruncated ?? false,
                NextMarker = response.NextMarker ?? objects.LastOrDefault()?.Key
            };
        }

        public DeleteObjectResponse DeleteObject(DeleteObjectRequest request)
        {
            Wait(token => m_client.DeleteObjectAsync(request.BucketName, request.Key, token), request.Timeout);
            return new DeleteObjectResponse();
        }

        public void DeleteBucket(DeleteBucketRequest request)
        {
            Wait(token => m_client.DeleteBucketAsync(request.BucketName, token), request.Timeout);
        }

        public void PutBucket(PutBucketRequest request)
        {
            Wait(token => m_client.PutBucketAsync(request.BucketName, token), request.Timeout);
        }

        public S3Response PutObject(PutObjectRequest request)
        {
            request.Sent.BucketName = request.BucketName;
            request.Sent.Key = request.Key;
            Wait(token => m_client.PutObjectAsync(request.Sent, token), request.Timeout);
            return new S3Response();
        }

        public GetObjectResponse GetObject(GetObjectRequest request)
        {
            return new GetObjectResponse(
                Wait(token => m_client.GetObjectAsync(request.BucketName, request.Key, token), request.Timeout));
        }

        /// <summary>
        /// Waits for a version 4 call, cancelled after timeout milliseconds when timeout is set.
        /// </summary>
        private static TResponse Wait<TResponse>(Func<CancellationToken, Task<TResponse>> call, int timeout)
        {
            using (var cancel = new CancellationTokenSource())
            {
                if (timeout > 0)
                {
                    cancel.CancelAfter(timeout);
                }
                try
                {
                    return call(cancel.Token).GetAwaiter().GetResult();
                }
                catch (V4.AmazonS3Exception e)
                {
                    throw new AmazonS3Exception(e.Message, e, e.ErrorCode);
                }
            }
        }
    }
}
