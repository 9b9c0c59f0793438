/*
 * Integer result codes for download operations: zero means success and each negative value marks a
 * distinct failure or end state, labelled by its Chinese comment.
 */
namespace seldanix.Download
{
    /// <summary>
    /// Holds only constants, numbered from 0 down to -19 with no gaps and no duplicates.
    /// </summary>
    class ResultStatus
    {


        //! 成功
        public const int ERR_SUCCESS = 0;

        //! 失败
        public const int ERR_FAILED = -1;

        //! 参数错误
        public const int ERR_ARGUMENT = -2;

        //! 存在Socket错误
        public const int ERR_SOCK = -3;

        //! 地址解释错误
        public const int ERR_ADDR = -4;

        //! 已经存在User
        public const int ERR_EXISTUSER = -5;

        //! 数据接收结束
        public const int ERR_RECVOVER = -6;

        //! 数据发送结束
        public const int ERR_SENDOVER = -7;

        //! 数据接收错误
        public const int ERR_RECV = -8;

        //! 对端Socket断开
        public const int ERR_SOCKCLOSED = -9;

        //! 端口所有发送数据包氕完成
        public const int ERR_SOCKSENDOVER = -10;

        //! 端口允许最大发送数据数量受限
        public const int ERR_SOCKSENDLIMIT = -11;

        //! Socket致命错误
        public const int ERR_SOCKFATAL = -12;

        //! Event放弃
        public const int ERR_EVTOVER = -13;

        //! 要求等待中
        public const int ERR_WOULDBLOCK = -14;

        //! 文件访问错误
        public const int ERR_FILE = -15;

        //! Ping所有任务完成
        public const int ERR_PINGTASKOVER = -16;

        //! MaxPeer状态达到
        public const int ERR_PEERSOVER = -17;

        //! Check SHA失败
        public const int ERR_CHECKSHA = -18;

        //! 解析Metafile失败
        public const int ERR_METAPARSE = -19;
    }
}
