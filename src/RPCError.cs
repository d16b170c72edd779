/// <summary>
/// Codes stored in RPCResponse errno; COMPLETE (0) is the only code treated as success.
/// </summary>
public class RPCError {
    /// <summary>
    /// 0: 無任何錯誤
    /// </summary>
    public const int COMPLETE = 0;
    /// <summary>
    /// 1: 連線錯誤
    /// </summary>
    public const int CONNECTION = 1;
    /// <summary>
    /// 2: 網路有問題
    /// </summary>
    public const int IOERROR = 2;
    /// <summary>
    /// 3: 傳到server前的序列化失敗
    /// </summary>
    public const int SERIALIZE = 3;
    /// <summary>
    /// 4: 跟server溝通後的反序列化失敗
    /// </summary>
    public const int DESERIALIZE = 4;
    /// <summary>
    /// 5: 溝通的資料包格式不正確
    /// </summary>
    public const int DATA_FORMAT = 5;
}
