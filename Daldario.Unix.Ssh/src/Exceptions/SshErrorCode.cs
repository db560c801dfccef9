namespace Daldario.Unix.Ssh.Exceptions;

/// <summary>
/// Describes known errors which could be translated to .NET exceptions
/// </summary>
public enum SshErrorCode
{
    /// <summary>
    /// No error
    /// </summary>
    NoneError = 0,

    /// <summary>
    /// The socket was disconnected
    /// </summary>
    SocketNoneError = -1,

    /// <summary>
    /// Failed receiving banner from remote host
    /// </summary>
    BannerRecvError = -2,

    /// <summary>
    /// Failed writing banner to the remote host
    /// </summary>
    BannerSendError = -3,

    /// <summary>
    /// Invalid MAC received
    /// </summary>
    InvalidMacError = -4,

    /// <summary>
    /// Unable to exchange encryption keys
    /// </summary>
    KexFailureError = -5,

    /// <summary>
    /// A memory allocation call failed
    /// </summary>
    AllocError = -6,

    /// <summary>
    /// Unable to send data on socket
    /// </summary>
    SocketSendError = -7,

    /// <summary>
    /// Key exchange failure
    /// </summary>
    KeyExchangeFailure = -8,

    /// <summary>
    /// Timeout while waiting
    /// </summary>
    TimeoutError = -9,

    /// <summary>
    /// Unable to initialize a hostkey context
    /// </summary>
    HostKeyInitError = -10,

    /// <summary>
    /// Unknown, reserved
    /// </summary>
    HostKeySignError = -11,
        
    /// <summary>
    /// Unable to decrypt data
    /// </summary>
    DecryptError = -12,

    /// <summary>
    /// Packet contains unexpected field type
    /// </summary>
    SocketDisconnectError = -13,

    /// <summary>
    /// Invalid packet encountered
    /// </summary>
    ProtoError = -14,

    /// <summary>
    /// Password has expired
    /// </summary>
    PasswordExpiredError = -15,

    /// <summary>
    /// file / fopen error
    /// </summary>
    FileError = -16,

    /// <summary>
    /// Authentication method failed
    /// </summary>
    MethodNoneError = -17,

    /// <summary>
    /// Authentication failed
    /// </summary>
    AuthenticationFailedError = -18,

    /// <summary>
    /// The credentials provided require the client to authenticate with a random
    /// challenge provided by the server.
    /// </summary>
    PublicKeyUnrecognizedError = -18,

    /// <summary>
    /// The credentials provided require the client to authenticate with a random
    /// challenge provided by the server.
    /// </summary>
    PublicKeyUnverifiedError = -19,

    /// <summary>
    /// The SSH client requested an operation in the wrong order.
    /// </summary>
    ChannelOutOfOrderError = -20,

    /// <summary>
    /// Unspecified failure - error number and message not available.
    /// </summary>
    ChannelFailureError = -21,

    /// <summary>
    /// Channel request has been denied.
    /// </summary>
    ChannelRequestDeniedError = -22,

    /// <summary>
    /// The requested channel does not exist.
    /// </summary>
    ChannelUnknownError = -23,

    /// <summary>
    /// The data exceeds the available space in the current window.
    /// </summary>
    ChannelWindowExceededError = -24,

    /// <summary>
    /// The packet size is larger than allowed on the channel.
    /// </summary>
    ChannelPacketExceededError = -25,

    /// <summary>
    /// This channel has already been closed by the remote host.
    /// </summary>
    ChannelClosedError = -26,

    /// <summary>
    /// EOF has already been sent on this channel.
    /// </summary>
    ChannelEofSentError = -27,

    /// <summary>
    /// Generic SCP failure code
    /// </summary>
    ScpProtocolError = -28,

    /// <summary>
    /// Compression/decompression error
    /// </summary>
    ZLibError = -29,
    
    /// <summary>
    /// Socket timeout
    /// </summary>
    SocketTimeoutError = -30,
    
    /// <summary>
    /// SFTP protocol error
    /// </summary>
    SFtpProtocolError = -31,
    
    /// <summary>
    /// No such file or directory
    /// </summary>
    RequestDeniedError = -32,
    
    /// <summary>
    /// Function not implemented
    /// </summary>
    MethodNotSupportedError = -33,
    
    /// <summary>
    /// Invalid value specified
    /// </summary>
    InvalError = -34,

    /// <summary>
    /// Invalid poll request type
    /// </summary>
    InvalidPollTypeError = -35,

    /// <summary>
    /// Invalid type in public key
    /// </summary>
    PublicKeyProtocolError = -36,
    
    /// <summary>
    /// Duplicated callback
    /// </summary>
    AgainError = -37,
    
    /// <summary>
    /// Destination buffer too small
    /// </summary>
    BufferTooSmallError = -38,
    
    /// <summary>
    /// Invalid internal call, blocking call while non-blocking
    /// </summary>
    BadUseError = -39,
    
    /// <summary>
    /// Error while compressing data
    /// </summary>
    Compress = -40,
    
    /// <summary>
    /// Destination data too long to fit in buffer
    /// </summary>
    OutOfBoundaryError = -41,
    
    /// <summary>
    /// Agent protocol error
    /// </summary>
    AgentProtocolError = -42,
    
    /// <summary>
    /// Error while receiving socket
    /// </summary>
    SocketRecvError = -43,
    
    /// <summary>
    /// Error while encrypting data
    /// </summary>
    EncryptError = -44,

    /// <summary>
    /// Bad socket provided
    /// </summary>
    BadSocketError = -45,

    /// <summary>
    /// Unknown known hosts server error
    /// </summary>
    KnownHostsError = -46,

    /// <summary>
    /// Alias of -2, not a separate code.
    /// </summary>
    BannerNoneError = BannerRecvError, // Deprecated in favor of BannerRecvError
}
